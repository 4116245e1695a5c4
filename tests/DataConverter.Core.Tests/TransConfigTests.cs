/*
 * Checks against the embedded TransConfig.xml that each version gets its own item set, and that
 * table selection follows the ticks and the head-office choices. The expectations assume exactly
 * one other version whose name does not contain "eShop4".
 */
using System.Linq;
using DataConverter.Core.Model;

namespace DataConverter.Core.Tests
{
    public class TransConfigTests
    {
        private static readonly string[] BaseTypes = { "分店仓库", "供应商/客户", "品牌", "商品", "会员" };
        private static readonly string[] EShop4Only = { "项目储值", "寄存", "会员计次" };

        [Fact]
        public void GetTrasList_GivesEachVersionItsItems()
        {
            var eShop4 = DataType.GetTrasList("eShop4");
            var other = DataType.GetTrasList(DataType.GetVersionList().Single(v => !v.Contains("eShop4")));

            // A null version must give the same keys as the first listed version.
            Assert.Equal(DataType.GetTrasList(DataType.GetVersionList()[0]).Keys, DataType.GetTrasList(null).Keys);
            Assert.Equal(BaseTypes.Concat(new[] { "门店价格", "库存", "成本价" }).Concat(EShop4Only)
                .Concat(new[] { "历史分店仓库", "历史供应商/客户", "历史销售流水", "历史收银流水", "历史会员积分流水", "历史会员储值流水" }), eShop4.Keys);
            // The other version must have the same items in the same order, minus the three items
            // that exist only in eShop4.
            Assert.Equal(eShop4.Keys.Except(EShop4Only), other.Keys);
            Assert.All(eShop4.Values, d => Assert.Equal(BaseTypes.Contains(d.Name), d.IsTrans));
            Assert.Equal("branch_price", eShop4["门店价格"].Tables.Single().TableName);
            Assert.Equal("price_adjust_order", other["门店价格"].Tables.Single().TableName);

            // Each GetTrasList call builds new objects, so ticking an item in one result must not
            // change the next result.
            eShop4["库存"].IsTrans = true;
            Assert.False(DataType.GetTrasList("eShop4")["库存"].IsTrans);
        }

        [Fact]
        public void GetTrasTableList_FollowsTicksAndHQChoices()
        {
            var dataTypes = DataType.GetTrasList("eShop4");
            dataTypes["会员"].IsTrans = false;
            dataTypes["库存"].IsTrans = true;
            dataTypes["成本价"].IsTrans = true;

            var tables = TransTableInfo.GetTrasTableList(dataTypes, new UserSettingInfo { IsCreateHQStock = true, IsCreateHQCost = false });

            // The order follows the config, items first and then their tables. 会员 is unticked and
            // dropped, IsCreateHQStock true keeps hq_stock, and IsCreateHQCost false keeps
            // branch_cost.
            Assert.Equal(new[] { "branch", "supcust", "brand", "item", "hq_stock", "branch_cost" }, tables.Select(t => t.TableName));
        }
    }
}
