#pragma warning disable 1591

namespace TelteTix.Billards.PC.SubViews {
    
    
    /// <summary>
    /// SanDanJiLuView
    /// </summary>
    public class SanDanJiLuView : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 51 "..\..\..\..\Views\SubViews\SanDanJiLuView.xaml"
        internal System.Windows.Controls.DataGrid MyDataGrid;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        public SanDanJiLuView() {
            InitializeComponent();
        }

        private void MyDataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e) {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TelteTix.Billards.PC;component/views/subviews/sandanjiluview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\SubViews\SanDanJiLuView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MyDataGrid = ((System.Windows.Controls.DataGrid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
