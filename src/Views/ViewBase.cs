/*
 * Sets the window's flow direction from LayoutInfo, then outside the designer invokes the
 * subclass's public InitializeComponent through reflection.
 */
using System.Windows;
using System.ComponentModel;

namespace BaseFilterEngineFix.Views
{
    [System.Diagnostics.DebuggerNonUserCode]
    public class ViewBase : Window
    {
        public ViewBase()
        {
            FlowDirection = LayoutInfo.GetFlowDirection();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                GetType().GetMethod("InitializeComponent").Invoke(this, null);
            }
        }
    }
}
