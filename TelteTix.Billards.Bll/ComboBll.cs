using System;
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
            throw new NotImplementedException();
        }

        public bool IsCancelCombo(Guid orId, Guid batId)
        {
            throw new NotImplementedException();
        }
    }
}
