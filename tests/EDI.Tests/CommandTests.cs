using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace EDI.Tests
{
    /// <summary>The five data-exchange commands through MainBLL.Command, as the program hands them on from pos.ini.</summary>
    [Collection("stand-ins")]
    public class CommandTests
    {
        /// <summary>
        /// Reads the id column as strings and sorts them, so the assertions compare sets of ids
        /// whatever order a query returns its rows in.
        /// </summary>
        private static string[] Ids(DataTable table) => table.Rows.Cast<DataRow>().Select(r => r["id"].ToString()).OrderBy(id => id).ToArray();

        /// <summary>
        /// Does the same for a table in the store's own database, read through the program's
        /// OdbcHelper instead of head office.
        /// </summary>
        private static string[] StoreIds(string table) => Ids(new Utility.OdbcHelper().ExecuteDataTable("select id from " + table));

        [Theory]
        [InlineData("")]
        [InlineData("xml")]
        public void FirstDownloadsEverythingAndStartsThePos(string model)
        {
            Stands.Reset(model);
            // Points resetrunfile at a vellera.exe under the test root; after the run, exactly one
            // process named vellera must exist.
            Stands.PosIni.SetValue("datachange", "resetrunfile", Stands.Root + "/run/pos\\vellera.exe");
            Stands.Run("first", done: () => Stands.PosIni.GetValue("EDI", "autoclose") == "0");
            Assert.Equal(new[] { "P01", "P03" }, StoreIds("tb_pay"));
            Assert.Equal(new[] { "SP01", "SP02" }, StoreIds("tb_shopsp"));
            Assert.Equal(new[] { "PIC01", "PIC02" }, StoreIds("tb_sp_pic"));
            Assert.Single(Process.GetProcessesByName("vellera"));
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "command"));
            Stands.Reset();
        }

        [Theory]
        [InlineData("")]
        [InlineData("xml")]
        public void JbzlBringsTheRowsChangedSinceTheLastNlast(string model)
        {
            Stands.Reset(model);
            Stands.Run("jbzl");
            // Each changed or new row gets an nlast of 20, 21 or 22, above the values the first
            // jbzl left in the store, because head office packs only rows whose nlast is greater
            // than the value the store sends for that table.
            Stands.HeadOfficeRun("update tb_shopsp set mc = '矿泉水550ml', dj = 2.5, nlast = 20 where id = 'SP01'; insert into tb_pay values ('P05', '微信', '5', 21);"
                + "update tb_hy set membercard = null, nlast = 22 where id = 'HY02';");
            Stands.Run("jbzl");
            Assert.Equal("矿泉水550ml", Stands.StoreValue("select mc from tb_shopsp where id = 'SP01'"));
            Assert.Equal(new[] { "P01", "P03", "P05" }, StoreIds("tb_pay"));
            // Setting membercard to null checks that a null reaches the store instead of the old
            // card being kept.
            Assert.Equal("HY02", Stands.StoreValue("select id from tb_hy where membercard is null"));
            Assert.Equal("ok", Stands.PosIni.GetValue("datachange", "jbzl_state"));
            // Send queues a package whenever a query finds newer rows, and only Remove deletes
            // from the queue, so an empty queue means every queued package was fetched and
            // removed.
            Assert.Equal(0, Stands.HeadOffice("select * from queue").Rows.Count);
        }

        [Fact]
        public void JbzlSkipsAReceiveTableThePackageLacks()
        {
            Stands.Reset();
            // tb_kc is registered as a receive table in ts_project_receive, but head office packs
            // only its fixed list of master tables, so no package ever carries tb_kc. The run must
            // still apply the tb_shopsp change and empty the queue.
            Stands.Store("create table tb_kc (id varchar(40) not null, nlast bigint not null); create table tb_kc_tmp (like tb_kc);"
                + "insert into ts_project_receive values ('tb_kc', 'tb_kc_tmp', 'tb_kc.id = tb_kc_tmp.id');");
            Stands.Run("jbzl");
            Stands.HeadOfficeRun("update tb_shopsp set mc = '矿泉水550ml', nlast = 20 where id = 'SP01';");
            Stands.Run("jbzl");
            Assert.Equal("矿泉水550ml", Stands.StoreValue("select mc from tb_shopsp where id = 'SP01'"));
            Assert.Equal(0, Stands.HeadOffice("select * from queue").Rows.Count);
        }

        [Fact]
        public void AllRunsForALoggedInUserAndMarksItsTimes()
        {
            Stands.Reset();
            Stands.Run("all");
            Assert.Equal(new[] { "P01", "P03" }, StoreIds("tb_pay"));
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "command"));
            string time_b = Stands.PosIni.GetValue("datachange", "time_b"), time_e = Stands.PosIni.GetValue("datachange", "time_e");
            // time_e must begin with the current two-digit hour, and because both marks start with
            // that fixed-width hour, an ordinal string comparison orders them as times.
            Assert.Equal(DateTime.Now.ToString("HH"), time_e.Substring(0, 2));
            Assert.True(string.CompareOrdinal(time_b, time_e) < 0, time_b + " " + time_e);
        }

        [Fact]
        public void AllIsRefusedWithoutALoggedInUser()
        {
            Stands.Reset();
            // Without the username row in ts_local, the command is cleared but nothing runs:
            // time_b stays unset and tb_pay stays empty.
            Stands.Store("delete from ts_local where bm = 'username'");
            Stands.Run("all");
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "command"));
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "time_b"));
            Assert.Equal("0", Stands.StoreValue("select count(*) from tb_pay"));
        }

        [Fact]
        public void WithNoExchangeAddressTheCommandIsCleared()
        {
            Stands.Reset();
            Stands.Store("delete from ts_parm_terrace where parmcode = 'ediserviceadress'");
            // The command is written into pos.ini first, so an empty value afterwards shows the
            // program cleared it; an empty jbzl_state shows jbzl never reported a result.
            Stands.PosIni.SetValue("datachange", "command", "jbzl");
            Stands.Run("jbzl");
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "command"));
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "jbzl_state"));
        }

        [Fact]
        public void ATerminalTheServerDoesNotKnowIsRefused()
        {
            Stands.Reset();
            // The test relies on head office having no terminal ZD99, so Known fails, every
            // exchange call gets the refusal, jbzl_state becomes error and tb_pay stays empty.
            Stands.Store("update ts_local set value = 'ZD99' where bm = 'id_lszd'");
            Stands.Run("jbzl");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "jbzl_state"));
            Assert.Equal("0", Stands.StoreValue("select count(*) from tb_pay"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("xml")]
        public void YwzlUploadsClosedSalesInPagesAndMovesThemToTheCTables(string model)
        {
            Stands.Reset(model);
            // The first download runs before the sales are added, so the store holds its master
            // data.
            Stands.Program.Init();
            // B2 gets a null dh, to check that a null column arrives at head office as null in
            // both formats.
            Stands.Store(Stands.Sales + "update td_ls_1 set dh = null where id = 'B2';");
            Stands.Run("ywzl");
            Assert.Equal("ok", Stands.PosIni.GetValue("datachange", "ywzl_state"));
            Assert.Equal(new[] { "B1", "B2" }, Ids(Stands.HeadOffice("select id from td_ls_1")));
            Assert.Equal(new[] { "B2" }, Ids(Stands.HeadOffice("select id from td_ls_1 where dh is null")));
            Assert.Equal(new[] { "B1-P", "B2-P" }, Ids(Stands.HeadOffice("select id from td_ls_sk")));
            Assert.Equal(new[] { "B1-1", "B2-1" }, Ids(Stands.HeadOffice("select id from td_ls_2")));
            // Uploaded bills move from the td_ls tables to their c tables, while B3 is expected to
            // stay in td_ls_1 and never reach head office.
            Assert.Equal(new[] { "B1", "B2" }, StoreIds("td_ls_1c"));
            Assert.Equal(new[] { "B1-1", "B2-1" }, StoreIds("td_ls_2c"));
            Assert.Equal(new[] { "B1-P", "B2-P" }, StoreIds("td_ls_skc"));
            Assert.Equal(new[] { "B3" }, StoreIds("td_ls_1"));
        }

        [Fact]
        public void YwzlStopsWhenTheLinesDoNotAddUpToTheBill()
        {
            Stands.Reset("xml");
            Stands.Program.Init();
            // Changing one line amount to 9 makes B1's lines disagree with its bill; no bill may
            // move, B2 and B3 included, and the state must be error.
            Stands.Store(Stands.Sales + "update td_ls_2 set je = 9 where id = 'B1-1';");
            Stands.Run("ywzl");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "ywzl_state"));
            Assert.Equal(new[] { "B1", "B2", "B3" }, StoreIds("td_ls_1"));
            Assert.Empty(StoreIds("td_ls_1c"));
        }

        [Fact]
        public void UploadsTheServerRefusesOrNeverGetsAreErrors()
        {
            Stands.Reset();
            Stands.Program.Init();
            // With the unknown terminal ZD99, head office refuses the upload, and all three bills
            // stay in td_ls_1.
            Stands.Store(Stands.Sales + "update ts_local set value = 'ZD99' where bm = 'id_lszd';");
            Stands.Run("ywzl");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "ywzl_state"));
            Assert.Equal(new[] { "B1", "B2", "B3" }, StoreIds("td_ls_1"));

            // Copies the sales into the c tables so unload has rows to resend in the window set
            // next, which runs from two hours ago to thirty minutes ago.
            Stands.Store("insert into td_ls_1c select * from td_ls_1; insert into td_ls_2c select * from td_ls_2; insert into td_ls_skc select * from td_ls_sk;");
            Stands.PosIni.SetValue("datachange", "unload_rq_b", DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            Stands.PosIni.SetValue("datachange", "unload_rq_e", DateTime.Now.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss"));
            Stands.Run("unload", "unload_command");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "unload_state"));

            // Switches to the XML model and restores the terminal id ZD01, so the refusal is no
            // longer the cause, then points the exchange address at port 1 on the local host,
            // where the upload is expected never to arrive; that too must end in error.
            Stands.EdiIni.SetValue("ediset", "model", "xml");
            Stands.Store("update ts_local set value = 'ZD01' where bm = 'id_lszd'; update ts_parm_terrace set parmvalue = '127.0.0.1:1' where parmcode = 'ediserviceadress';");
            Stands.Run("unload", "unload_command");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "unload_state"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("xml")]
        public void UnloadResendsTheRangeAndKeepsTheLocalRows(string model)
        {
            Stands.Reset(model);
            // Puts the sales straight into the c tables; the trailing space in each pattern limits
            // the rename to the plain table names.
            Stands.Store(Stands.Sales.Replace("td_ls_1 ", "td_ls_1c ").Replace("td_ls_2 ", "td_ls_2c ").Replace("td_ls_sk ", "td_ls_skc "));
            // The resend window runs from two hours ago to thirty minutes ago, written in
            // yyyy-MM-dd HH:mm:ss form.
            Stands.PosIni.SetValue("datachange", "unload_rq_b", DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            Stands.PosIni.SetValue("datachange", "unload_rq_e", DateTime.Now.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss"));
            Stands.Run("unload", "unload_command");
            Assert.Equal("ok", Stands.PosIni.GetValue("datachange", "unload_state"));
            Assert.Equal("", Stands.PosIni.GetValue("datachange", "unload_command"));
            Assert.Equal(new[] { "B1", "B2" }, Ids(Stands.HeadOffice("select id from td_ls_1")));
            Assert.Equal(new[] { "B1-1", "B2-1" }, Ids(Stands.HeadOffice("select id from td_ls_2")));
            // All three bills stay in td_ls_1c, because unload sends copies and deletes nothing
            // locally.
            Assert.Equal(new[] { "B1", "B2", "B3" }, StoreIds("td_ls_1c"));
        }

        [Fact]
        public void UnloadWithoutARangeIsAnError()
        {
            Stands.Reset("xml");
            // No unload_rq_b or unload_rq_e is set here, and the missing range must be reported as
            // error.
            Stands.Run("unload", "unload_command");
            Assert.Equal("error", Stands.PosIni.GetValue("datachange", "unload_state"));
        }
    }
}
