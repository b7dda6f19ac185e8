/*
 * Builds key-to-name lookup tables for back-office drop-down lists from two entity contexts, then
 * turns stored keys back into display names. Each get...Dic method queries one table, loads it
 * with ToList and copies every row into a new Dictionary. The key is usually the row Id as text
 * and the value is a name column. The getDictionaryName... helpers take one of those dictionaries
 * and resolve a single string key, an int key or a comma-separated key list. No state is kept
 * between calls, because every call reads its table again through a new context.
 */
using System.Collections.Generic;
using System.Linq;
using MySystem.BsModels;
using MySystem.Models;
using MsgTemplate = MySystem.Models.MsgTemplate;
using Library;

namespace MySystem
{
    /// <summary>
    /// 后台字典配置类
    /// </summary>
    public sealed class DictionaryClass
    {

        /// <summary>
        /// Each access creates a fresh context, so calls and requests never share a context or its
        /// change tracker.
        /// </summary>
        private static Models.WebCMSEntities db { get { return new Models.WebCMSEntities(); } }
        /// <summary>
        /// Same per-access pattern for the second model's context; only the Col and SysAdminRole
        /// lookups read through it, and every other lookup reads through db.
        /// </summary>
        private static BsModels.WebCMSEntities bsdb { get { return new BsModels.WebCMSEntities(); } }

        /// <summary>
        /// col下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getColDic() {
            // ToList loads the whole table with no filter or ordering, so the dictionary gets
            // every row in whatever order the database returns them.
            var res = bsdb.Col.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (BsModels.Col item in res)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so two rows sharing a
                // ColId fail the whole call, and a null ColId or ColName throws
                // NullReferenceException on ToString; the same failures apply to every lookup
                // below that uses Add with ToString.
                result.Add(item.ColId.ToString(), item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取mgtemplate下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMsgTemplateDic()
        {
            var res = db.MsgTemplate.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (MsgTemplate item in res)
            {
                result.Add(item.Id.ToString(), item.Title.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取产品运费列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getProductFareTempDic()
        {
            var res = db.ProductFareTemp.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ProductFareTemp item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取商户分类
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMerchantClassDic()
        {
            var res = db.MerchantClass.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (MerchantClass item in res)
            {
                result.Add(item.Id.ToString(), item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取合同分类
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMerchantColDic()
        {
            var res = db.MerchantCol.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (MerchantCol item in res)
            {
                // Keyed by ColId rather than Id, so callers look contract categories up by that
                // column's text.
                result.Add(item.ColId.ToString(), item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取商户信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMerchantInfoDic()
        {
            var res = db.MerchantInfo.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (MerchantInfo item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取获利对象活动
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getProfitObjectsActivesDic()
        {
            var res = db.ProfitObjectsActives.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ProfitObjectsActives item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same query and mapping as getKqProductsDic; both return Id to Name for every KqProducts
        /// row.
        /// </summary>
        public Dictionary<string, string> getKqProductBrandDic()
        {
            var res = db.KqProducts.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (KqProducts item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getUsersDic()
        {
            var res = db.Users.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Users item in res)
            {
                // RealName gets a plain ToString here, so one user without a real name stops the
                // call with NullReferenceException; getTopUserDic passes it through CheckNull
                // first.
                result.Add(item.Id.ToString(), item.RealName.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getStoreHouseDic()
        {
            var res = db.StoreHouse.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (StoreHouse item in res)
            {
                result.Add(item.Id.ToString(), item.StoreName.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getUserBackKindDic() {
            var res = db.UserBackKind.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (UserBackKind item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getUserLevelSetDic()
        {
            var res = db.UserLevelSet.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (UserLevelSet item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getProductsDic()
        {
            var res = db.Products.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Products item in res)
            {
                result.Add(item.Id.ToString(), item.ProductName.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getErpCompanysDic()
        {
            var res = db.ErpCompanys.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ErpCompanys item in res)
            {
                // Name is both key and value, so two companies with the same name make Add throw;
                // OrderDictionary.getErpCompanysDic keys the same table by Id instead.
                result.Add(item.Name.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getPosCouponsDic()
        {
            var res = db.PosCoupons.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (PosCoupons item in res)
            {
                // The visible label is the coupon's ExchangeCode, keyed by coupon Id.
                result.Add(item.Id.ToString(), item.ExchangeCode.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getBanksDic()
        {
            var res = db.BankInfo.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (BankInfo item in res)
            {
                // BankCode is used as the key without ToString, so callers look banks up by code,
                // not Id; a null code makes Add throw ArgumentNullException and a repeated code
                // throws ArgumentException.
                result.Add(item.BankCode,item.BankName);
            }
            return result;
        }

        public Dictionary<string, string> getTopUserDic()
        {
            // Keeps only users whose ParentUserId is 0 and sorts them by Id before insertion; for
            // example, top-level Ids 7, 3 and 12 are added in the order 3, 7, 12.
            var res = db.Users.Where(m => m.ParentUserId == 0).OrderBy(m=>m.Id).ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Users item in res)
            {
                result.Add(item.Id.ToString(), item.RealName.CheckNull().ToString());
            }
            return result;
        }

        /// <summary>
        /// col下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getColDic(string ColId = "")
        {
            // Keeps rows whose ColId begins with the prefix, ordered by ColId text: with "01",
            // rows "01", "0101" and "0102" stay and "02" is dropped, and the default "" keeps
            // every row. A call written getColDic() binds to the parameterless overload above, not
            // this one, so it gets unfiltered, unordered rows.
            var res = bsdb.Col.Where(m=>m.ColId.StartsWith(ColId)).OrderBy(m=>m.ColId).ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (BsModels.Col item in res)
            {
                result.Add(item.ColId.ToString(), item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// col下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> getColDicForInt(string ColId = "")
        {
            // Same prefix filter and order as getColDic(string), but the key is the integer Id, so
            // the result pairs with getDictionaryNameById while the filtering still works on ColId
            // text.
            var res = bsdb.Col.Where(m => m.ColId.StartsWith(ColId)).OrderBy(m => m.ColId).ToList();
            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (BsModels.Col item in res)
            {
                result.Add(item.Id, item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 角色下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getRoleDic()
        {
            // Same query and mapping as getSysAdminRoleDic; both return role Id to Name from bsdb.
            var res = bsdb.SysAdminRole.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (BsModels.SysAdminRole item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 角色下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getSysAdminRoleDic()
        {
            var res = bsdb.SysAdminRole.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (BsModels.SysAdminRole item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 管理员下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getSysAdminDic()
        {
            // Admins are read through db while roles are read through bsdb.
            var res = db.SysAdmin.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Models.SysAdmin item in res)
            {
                result.Add(item.Id.ToString(), item.AdminName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 小仓下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getSmallStoreHouseDic()
        {
            var res = db.SmallStoreHouse.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (SmallStoreHouse item in res)
            {
                result.Add(item.Id.ToString(), item.StoreName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取产品列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getKqProductsDic()
        {
            var res = db.KqProducts.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (KqProducts item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getPosMachinesTwoDic()
        {
            var res = db.PosMachinesTwo.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (PosMachinesTwo item in res)
            {
                result.Add(item.Id.ToString(), item.PosSn.ToString());
            }
            return result;
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNameByKey(Dictionary<string, string> data, string key) {
            // A missing key gives an empty string instead of an exception; a null key makes
            // ContainsKey throw ArgumentNullException.
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            return "";
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNameById(Dictionary<int, string> data, int key)
        {
            // Int-key counterpart for dictionaries such as the one from getColDicForInt; a missing
            // Id yields an empty string.
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            return "";
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNamesByKeys(Dictionary<string, string> data, string keys)
        {
            string result = "";
            // Split keeps spaces and empty entries, so "1, 2" looks up "1" and " 2" and only exact
            // matches are found.
            string[] ss = keys.Split(',');
            foreach (string item in ss)
            {
                // Unknown keys are skipped silently: with data {"1":"A","2":"B"} and keys "1,3,2"
                // the loop builds "A,B," and the method returns "A,B". An empty keys string gives
                // "" unless data has an empty key.
                if (data.ContainsKey(item))
                {
                    result += data[item] + ",";
                }
            }
            // TrimEnd removes every trailing comma, including any at the end of the last name
            // itself, not only the separator the loop appended.
            return result.TrimEnd(',');
        }
    }
}
