using System;
using System.Data;
using System.Linq;
using DAL;
using Utility;
using Xunit;

namespace EDI.Tests
{
    [Collection("stand-ins")]
    public class StoreTests
    {
        private readonly OdbcDAL odbcDAL = new OdbcDAL();
        private readonly OdbcHelper db = new OdbcHelper();

        public StoreTests()
        {
            Stands.Reset();
        }

        [Fact]
        public void TsqlFormsRunThroughTheProxy()
        {
            db.ExecuteNonQuery("insert into tb_shopsp (id, id_kcsp, barcode, dw, dj, nlast) values ('SP1', 'KC1', '690001', '瓶', 3, 5), ('SP1', 'KC2', '690002', '箱', 30, 6)");
            Assert.Single(odbcDAL.GetShopsps("SP1"));
            Assert.True(odbcDAL.GetTableFields().Columns.Contains("candao_bz"));
        }
    }
}
