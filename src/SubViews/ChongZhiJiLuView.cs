#pragma warning disable 1591

namespace TelteTix.Billards.PC.SubViews {
    
    
    /// <summary>
    /// ChongZhiJiLuView
    /// </summary>
    public class ChongZhiJiLuView : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 26 "..\..\..\Views\SubViews\ChongZhiJiLuView.xaml"
        internal System.Windows.Controls.TextBox tbSearch;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\Views\SubViews\ChongZhiJiLuView.xaml"
        internal System.Windows.Controls.DataGrid charegeDatagrid;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        public ChongZhiJiLuView() {
            InitializeComponent();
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
            System.Uri resourceLocater = new System.Uri("/TelteTix.Billards.PC;component/views/subviews/chongzhijiluview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\SubViews\ChongZhiJiLuView.xaml"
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
            this.tbSearch = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.charegeDatagrid = ((System.Windows.Controls.DataGrid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
