using System;
using System.Linq;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Table packages (combos).
    /// </summary>
    public class ComboBll
    {
        public ComboModel GetComboModel(Guid batId)
        {
            return DataStore.Table<ComboModel>().FindOne(c => c.BatId == batId);
        }

        /// <summary>
        /// Releases the package of a package order: its package reminder ends. False when the order is not a package order.
        /// </summary>
        public bool IsCancelCombo(Guid orId, Guid batId)
        {
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            if (order == null || order.OpenTableType != (int)OpenTableTypeTemp.套餐开台)
            {
                return false;
            }
            return new NotifiesBll().DeleteNotifies(DataStore.Table<NotifiesModel>().Find(n => n.BtId == order.BtId && n.TypeId == 12).ToList());
        }
    }
}
