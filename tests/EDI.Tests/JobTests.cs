using System.IO;
using System.Linq;
using Xunit;

namespace EDI.Tests
{
    /// <summary>The five background jobs that MainBLL.CommandThread starts, each on a store filled by the first download.</summary>
    [Collection("stand-ins")]
    public class JobTests
    {
        public JobTests()
        {
            Stands.Reset();
            Assert.True(Stands.Program.Init());
        }

        /// <summary>
        /// Lists the file names in a folder under the POS directory, sorted; a folder never created
        /// gives an empty array, so Assert.Empty holds before any download.
        /// </summary>
        private static string[] Files(string folder) =>
            Directory.Exists(Path.Combine(Stands.PosDirectory, folder))
                ? Directory.GetFiles(Path.Combine(Stands.PosDirectory, folder)).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];

        [Fact]
        public void AdsDownloadTheNewShownOnesAndMoveTheMarker()
        {
            // Renaming AD01's file to 'gone' makes its download fail; with one ad missing, the
            // tb_advert_nlast marker does not move and stays empty.
            Stands.Store("update tb_advert set filepath = replace(filepath, 'ad1', 'gone') where id = 'AD01'");
            Stands.Program.DownloadAdvert();
            Assert.Equal("", Stands.StoreValue("select value from ts_local where bm = 'tb_advert_nlast'"));

            Stands.Store("update tb_advert set filepath = replace(filepath, 'gone', 'ad1') where id = 'AD01'");
            // With the file name restored, both pictures arrive and the marker moves to 9.
            Stands.Program.DownloadAdvert();
            Assert.Equal(new[] { "ad1.png", "ad2.png" }, Files("advertpic"));
            Assert.Equal("9", Stands.StoreValue("select value from ts_local where bm = 'tb_advert_nlast'"));

            // After ad1.png is deleted, a further run must not fetch it again, since the marker
            // already covers its row.
            File.Delete(Path.Combine(Stands.PosDirectory, "advertpic", "ad1.png"));
            Stands.Program.DownloadAdvert();
            Assert.Equal(new[] { "ad2.png" }, Files("advertpic"));
        }

        [Fact]
        public void ProductPicturesAreNamedByProductOnlyWhenSwitchedOn()
        {
            // With downsppic at 0, no product picture is downloaded.
            Stands.Store("update ts_local set value = '0' where bm = 'downsppic'");
            Stands.Program.DownloadPicture();
            Assert.Empty(Files("sppic"));

            Stands.Store("update ts_local set value = '1' where bm = 'downsppic'");
            Stands.Program.DownloadPicture();
            // Files are named by product id, S01 and S02, with the extension taken from each URL,
            // and tb_sppic_nlast becomes 12.
            Assert.Equal(new[] { "S01.jpg", "S02.png" }, Files("sppic"));
            Assert.Equal("12", Stands.StoreValue("select value from ts_local where bm = 'tb_sppic_nlast'"));

            // A row with nlast 13 and a URL without an extension, added both at head office and in
            // the store, gives a file named just S03 and moves the marker to 13.
            string extensionless = "insert into tb_sp_pic values ('PIC03', 'S03', 'http://127.0.0.1:18080/files/sppic/s03', 0, 13)";
            Stands.HeadOfficeRun(extensionless);
            Stands.Store(extensionless);
            Stands.Program.DownloadPicture();
            Assert.Equal(new[] { "S01.jpg", "S02.png", "S03" }, Files("sppic"));
            Assert.Equal("13", Stands.StoreValue("select value from ts_local where bm = 'tb_sppic_nlast'"));
        }

        [Fact]
        public void PaidOrdersAreTakenWithTheirProductsAndConfirmed()
        {
            // DD01 and DD03 are expected in the store and marked completed at head office, while
            // DD02 stays open; each copied line carries its product, stock item, barcode and unit.
            Stands.Program.QueryLsddCountNew();
            Assert.Equal("DD01,DD03", Stands.StoreValue("select string_agg(id, ',' order by id) from td_ls_dd_1"));
            Assert.Equal("DD01 SP01 KC01 6900000000011 瓶,DD01 SP02 KC02 6900000000028 个,DD03 SP02 KC02 6900000000028 个",
                Stands.StoreValue("select string_agg(id_bill || ' ' || id_shopsp || ' ' || id_kcsp || ' ' || barcode || ' ' || dw, ',' order by id_bill, id_shopsp) from td_ls_dd_2"));
            Assert.Equal(new[] { "DD01 completed", "DD02 open", "DD03 completed" },
                Stands.HeadOffice("select id || ' ' || state from lsdd_1 order by id").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
            Assert.Equal("1", Stands.PosIni.GetValue("thread_run", "lsddcount"));
            Assert.Equal("true", Stands.PosIni.GetValue("thread_run", "linkservice"));
        }

        [Fact]
        public void AnOrderAlreadyInTheStoreIsOnlyConfirmedAgain()
        {
            // DD01 is already in the store, so the job must neither add a second bill nor copy its
            // lines, yet head office still marks it completed.
            Stands.Store("insert into td_ls_dd_1 (id, dh, bm_djlx, je_ys, je_pay) values ('DD01', 'WD20261201001', 'WD001', 20, 20)");
            Stands.Program.QueryLsddCountNew();
            Assert.Equal("1", Stands.StoreValue("select count(*) from td_ls_dd_1 where id = 'DD01'"));
            Assert.Equal("0", Stands.StoreValue("select count(*) from td_ls_dd_2 where id_bill = 'DD01'"));
            Assert.Equal("completed", Stands.HeadOffice("select state from lsdd_1 where id = 'DD01'").Rows[0][0]);
        }

        [Fact]
        public void NotificationsCountTheUnreadAndARefusedSignLeavesTheLinkDown()
        {
            Stands.Program.GetUnReadNotifyCountNew();
            Assert.Equal("2", Stands.PosIni.GetValue("thread_run", "messagecount"));
            Assert.Equal("true", Stands.PosIni.GetValue("thread_run", "linkservice"));

            // The stub checks signatures with the terminal's ticket as key, so a wrong ticket in
            // ts_local makes the check fail; linkservice then turns false and messagecount is
            // cleared.
            Stands.Store("update ts_local set value = 'not-the-ticket' where bm = 'ticket'");
            Stands.Program.GetUnReadNotifyCountNew();
            Assert.Equal("false", Stands.PosIni.GetValue("thread_run", "linkservice"));
            Assert.Equal("", Stands.PosIni.GetValue("thread_run", "messagecount"));
        }

        [Fact]
        public void MemberNoticesAreSentSignedOnceAndOnlyWhenSwitchedOn()
        {
            // B1 gets 3 points in jf_yd_mxtotal, and iskt_wxxxtz at 0 switches notices off, so the
            // first call sends nothing.
            Stands.Store(Stands.Sales + "update td_ls_1 set jf_yd_mxtotal = 3 where id = 'B1'; update ts_parm set parmvalue = '0' where parmcode = 'iskt_wxxxtz';");
            Stands.Program.SendMemberMessages();
            Assert.Equal(0, Stands.HeadOffice("select * from member_msg").Rows.Count);

            Stands.Store("update ts_parm set parmvalue = '1' where parmcode = 'iskt_wxxxtz'");
            Stands.Program.SendMemberMessages();
            // Two calls with notices switched on must send one notice: td_sendwxmessage records B1
            // as sent, and the second call skips it.
            Stands.Program.SendMemberMessages();
            System.Data.DataTable sent = Stands.HeadOffice("select shopname, json_param from member_msg");
            Assert.Equal(1, sent.Rows.Count);
            Assert.Equal("一号店", sent.Rows[0]["shopname"]);
            string notice = sent.Rows[0]["json_param"].ToString();
            Assert.Contains("\"id_bill\":\"B1\"", notice);
            Assert.Contains("\"msg_type\":\"3\"", notice);
            // Points and amounts are sent as strings with two decimals, so 3 points becomes
            // "3.00".
            Assert.Contains("\"bonus\":\"3.00\"", notice);
            Assert.Contains("\"totalamount\":\"10.00\"", notice);
            Assert.Contains("\"cardCode\":\"VIP0001\"", notice);
            Assert.Equal("B1", Stands.StoreValue("select id from td_sendwxmessage"));
        }
    }
}
