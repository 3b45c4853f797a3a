-- Stand-in data of head office (stubs/HeadOffice): run at its start and by tests to reload it.
drop table if exists terminal; drop table if exists app; drop table if exists member_msg; drop table if exists notify;
drop table if exists lsdd_1; drop table if exists lsdd_2; drop table if exists queue;
drop table if exists tb_pay; drop table if exists tb_shop; drop table if exists tb_shopsp; drop table if exists tb_hy;
drop table if exists tb_advert; drop table if exists tb_sp_pic;
drop table if exists td_ls_1; drop table if exists td_ls_2; drop table if exists td_ls_sk;

-- Registered terminals, and the ticket that signs the shop's business requests.
create table terminal (id_cyuser text, id_shop text, id_lszd text, id_masteruser text, ticket text);
insert into terminal values ('CY01', 'SHOP01', 'ZD01', 'MU01', 'ticket-0001-shop01');
-- Member service applications and their signing keys; the member notices received.
create table app (appid text, appkey text);
insert into app values ('WXAPP01', 'appkey-wx-0001');
create table member_msg (appid text, shopname text, json_param text);
create table notify (id text, id_shop text, title text, flag_read integer);
insert into notify values ('N1', 'SHOP01', '调价通知', 0), ('N2', 'SHOP01', '新品上架', 0), ('N3', 'SHOP01', '盘点通知', 1), ('N4', 'SHOP02', '调价通知', 0);
-- Online orders: state 'open' until ChangeLsddStateOperat sets it.
create table lsdd_1 (id text, id_shop text, order_type text, dh text, bm_djlx text, je_ys real, je_pay real, fs_wl_mc text, candao_bz text, rq text, state text);
insert into lsdd_1 values
('DD01', 'SHOP01', '1', 'WD20261201001', 'WD001', 20, 20, '顺丰', '少辣', '2026-12-01 10:00:00', 'open'),
('DD02', 'SHOP01', '1', 'WD20261201002', 'WD003', 30, 0, '', '', '2026-12-01 11:00:00', 'open'),
('DD03', 'SHOP01', '1', 'WD20261201003', 'WD030', 15, 0, '', '', '2026-12-01 12:00:00', 'open');
create table lsdd_2 (id_bill text, id_shopsp text, sl real);
insert into lsdd_2 values ('DD01', 'SP01', 2), ('DD01', 'SP02', 1), ('DD02', 'SP01', 3), ('DD03', 'SP02', 1);
-- Packages queued for a terminal by Send (query), handed out by Get, dropped by Remove.
create table queue (message_id text, id_lszd text, process text, body blob);

-- Master data exchanged with the store (same columns as the store database), newer rows have a larger nlast.
create table tb_pay (id text, mc text, flag_type text, nlast integer);
insert into tb_pay values ('P01', '现金', '1', 1), ('P03', '储值卡', '3', 2);
create table tb_shop (id text, mc text, nlast integer);
insert into tb_shop values ('SHOP01', '一号店', 3);
create table tb_shopsp (id text, id_shop text, id_sp text, id_kcsp text, barcode text, mc text, dw text, dj real, nlast integer);
insert into tb_shopsp values ('SP01', 'SHOP01', 'S01', 'KC01', '6900000000011', '矿泉水', '瓶', 2, 4), ('SP02', 'SHOP01', 'S02', 'KC02', '6900000000028', '面包', '个', 5.5, 5);
create table tb_hy (id text, name text, membercard text, phone text, nlast integer);
insert into tb_hy values ('HY01', '张三', 'VIP0001', '13800000001', 6), ('HY02', '李四', '', '13800000002', 7);
create table tb_advert (id text, filename text, filepath text, flag_state integer, flag_delete integer, nlast integer);
insert into tb_advert values
('AD01', 'ad1.png', 'http://127.0.0.1:18080/files/advert/ad1.png', 1, 0, 8),
('AD02', 'ad2.png', 'http://127.0.0.1:18080/files/advert/ad2.png', 1, 0, 9),
('AD03', 'ad3.png', 'http://127.0.0.1:18080/files/advert/ad3.png', 0, 0, 10);
create table tb_sp_pic (id text, id_sp text, pic_path text, flag_delete integer, nlast integer);
insert into tb_sp_pic values
('PIC01', 'S01', 'http://127.0.0.1:18080/files/sppic/s01.jpg', 0, 11),
('PIC02', 'S02', 'http://127.0.0.1:18080/files/sppic/s02.png', 0, 12);
