/*
 * A view model that adds no state: its constructor and its LoadData override both do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Common;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class MessageVModel:BaseVModel
    {
        public MessageVModel()
        {

        }
        public override void LoadData()
        {
        }
    }
}
