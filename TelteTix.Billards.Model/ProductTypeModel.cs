/*
 * One goods category: a Guid key, a name, an int TypeId and an optional sort order.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 商品类别
    /// </summary>
    public class ProductTypeModel
    {
        public Guid Gid { get; set; }
        public string TypeName { get; set; }
        public int TypeId { get; set; }
        public int? OrderBy { get; set; }
    }
}
