using System.Linq;
using DAL;
using Xunit;

namespace EDI.Tests
{
    /// <summary>OdbcDAL's T-SQL, unchanged, against the store stand-in (PostgreSQL behind the proxy).</summary>
    [Collection("stand-ins")]
    public class StoreTests
    {
        private readonly OdbcDAL odbcDAL = new OdbcDAL();

        public StoreTests()
        {
            Stands.Reset();
        }

        [Fact]
        public void TopAndIsnullFormsRunThroughTheProxy()
        {
            // Pay type P03 carries the flag read back below, and B1's payment in Stands.Sales uses
            // P03 with amount 10.
            Stands.Store("insert into tb_shopsp (id, id_kcsp, barcode, dw, dj, nlast) values ('SP1', 'KC1', '690001', '瓶', 3, 5), ('SP1', 'KC2', '690002', '箱', 30, 6);"
                + "insert into tb_pay values ('P03', '储值卡', '3', 1);" + Stands.Sales);
            Assert.Single(odbcDAL.GetShopsps("SP1"));
            Assert.True(odbcDAL.GetTableFields().Columns.Contains("candao_bz"));
            Model.Ts_Ls_Sk payment = odbcDAL.GetVTdLsSk("B1").Single();
            Assert.Equal("3", payment.flag_type);
            Assert.Equal(10m, payment.je_czk);
        }

        [Fact]
        public void UpdateLocalKeepsOneRowPerKey()
        {
            odbcDAL.UpdateLocal("tb_advert_nlast", "5");
            // Writing the same key twice must leave one row, holding the later value, 9.
            odbcDAL.UpdateLocal("tb_advert_nlast", "9");
            Assert.Equal("1", Stands.StoreValue("select count(*) from ts_local where bm = 'tb_advert_nlast'"));
            Assert.Equal("9", odbcDAL.GetLocal("tb_advert_nlast"));
        }
    }
}
