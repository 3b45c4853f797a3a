-- 门店数据库：OdbcDAL 读写的表和视图
create table ts_local (bm varchar(50) not null, value varchar(500));
create table ts_parm_terrace (parmcode varchar(50) not null, parmvalue varchar(500));
create table ts_parm (parmcode varchar(50) not null, parmvalue varchar(500));
create table ts_project_receive (table_name varchar(50) not null, im_from varchar(50) not null, im_filter varchar(500) not null);
create table ts_project_send (table_name varchar(50) not null);

create table tb_pay (id varchar(40) not null, mc varchar(100), flag_type varchar(10), nlast bigint not null);
create table tb_shop (id varchar(40) not null, mc varchar(100), nlast bigint not null);
create table tb_shopsp (id varchar(40) not null, id_shop varchar(40), id_sp varchar(40), id_kcsp varchar(40), barcode varchar(50), mc varchar(100), dw varchar(20), dj numeric(18,4) not null, nlast bigint not null);
create table tb_hy (id varchar(40) not null, name varchar(100), membercard varchar(50), phone varchar(30), nlast bigint not null);
create table tb_advert (id varchar(40) not null, filename varchar(200), filepath varchar(500), flag_state int not null, flag_delete int not null, nlast bigint not null);
create table tb_sp_pic (id varchar(40) not null, id_sp varchar(40), pic_path varchar(500), flag_delete int not null, nlast bigint not null);
create table tb_pay_tmp (like tb_pay);
create table tb_shop_tmp (like tb_shop);
create table tb_shopsp_tmp (like tb_shopsp);
create table tb_hy_tmp (like tb_hy);
create table tb_advert_tmp (like tb_advert);
create table tb_sp_pic_tmp (like tb_sp_pic);

create table td_ls_1 (id varchar(40) not null, dh varchar(50), id_shop varchar(40), id_hy varchar(40) not null default '', rq timestamp not null, je_mxtotal numeric(18,4) not null, je_ys numeric(18,4) not null, jf_yd_mxtotal numeric(18,4) not null);
create table td_ls_2 (id varchar(40) not null, id_bill varchar(40) not null, id_shopsp varchar(40), sl numeric(18,4) not null, je numeric(18,4) not null);
create table td_ls_sk (id varchar(40) not null, id_bill varchar(40) not null, id_pay varchar(40), je numeric(18,4) not null);
create table td_ls_1c (like td_ls_1 including defaults);
create table td_ls_2c (like td_ls_2);
create table td_ls_skc (like td_ls_sk);
create table td_ls_1_tmp (like td_ls_1 including defaults);
create table td_ls_2_tmp (like td_ls_2);
create table td_ls_sk_tmp (like td_ls_sk);
create view v_td_ls_sk as select * from td_ls_sk union all select * from td_ls_skc;
create table td_sendwxmessage (id varchar(40) not null);

create table td_ls_dd_1 (id varchar(40) not null, dh varchar(50), bm_djlx varchar(20), je_ys numeric(18,4) not null, je_pay numeric(18,4) not null, fs_wl_mc varchar(100), candao_bz varchar(200));
create table td_ls_dd_1c (like td_ls_dd_1);
create table td_ls_dd_2 (id_bill varchar(40) not null, id_shopsp varchar(40), id_kcsp varchar(40), barcode varchar(50), dw varchar(20));
