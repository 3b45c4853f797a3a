-- Stand-in data: one store's settings in the store database (loaded after src/DAL/Schema.sql).
-- ticket and appkey are stored as PublicMethod.Test_withkey turns them back (clear: ticket-0001-shop01, appkey-wx-0001).
-- Every service address points at the head-office stand-in on this machine (stubs/HeadOffice, port 18080).
insert into ts_local (bm, value) values
('id_masteruser', 'MU01'), ('id_shop', 'SHOP01'), ('id_cyuser', 'CY01'), ('id_lszd', 'ZD01'),
('ticket', 'ICAgICAgcnt1aW59PyksNXh+'), ('macaddress', '00-11-22-33-44-55'), ('username', 'cashier01'),
('appid', 'WXAPP01'), ('appkey', 'NTkzICAtcjw9dG9gfHA='), ('downsppic', '1'), ('is_auto_wlddjd', '1');
insert into ts_parm_terrace (parmcode, parmvalue) values
('ediserviceadress', '127.0.0.1:18080'), ('appserviceadress', '127.0.0.1:18080'),
('memberserviceadress', 'http://127.0.0.1:18080'), ('edisoftversion', '4.10');
insert into ts_parm (parmcode, parmvalue) values ('iskt_wxxxtz', '1');
insert into ts_project_receive (table_name, im_from, im_filter) values
('tb_pay', 'tb_pay_tmp', 'tb_pay.id = tb_pay_tmp.id'),
('tb_shop', 'tb_shop_tmp', 'tb_shop.id = tb_shop_tmp.id'),
('tb_shopsp', 'tb_shopsp_tmp', 'tb_shopsp.id = tb_shopsp_tmp.id'),
('tb_hy', 'tb_hy_tmp', 'tb_hy.id = tb_hy_tmp.id'),
('tb_advert', 'tb_advert_tmp', 'tb_advert.id = tb_advert_tmp.id'),
('tb_sp_pic', 'tb_sp_pic_tmp', 'tb_sp_pic.id = tb_sp_pic_tmp.id');
insert into ts_project_send (table_name) values ('td_ls_sk'), ('td_ls_1'), ('td_ls_2');
