#pragma warning disable 1591

namespace TelteTix.Billards.PC.SubViews {
    
    
    /// <summary>
    /// JieSuanJiLuView
    /// </summary>
    public class JieSuanJiLuView : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 53 "..\..\..\..\Views\SubViews\JieSuanJiLuView.xaml"
        internal System.Windows.Controls.DataGrid TransDataGrid;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        public JieSuanJiLuView() {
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
            System.Uri resourceLocater = new System.Uri("/TelteTix.Billards.PC;component/views/subviews/jiesuanjiluview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\SubViews\JieSuanJiLuView.xaml"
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
            this.TransDataGrid = ((System.Windows.Controls.DataGrid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
