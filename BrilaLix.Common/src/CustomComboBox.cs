/*
 * Combo box whose handler marks bring-into-view requests as handled, so scrolling an item into
 * view happens only while an arrow key is held.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Automation;
using BrilaLix.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace BrilaLix.Common
{
    public partial class CustomComboBox : ComboBox
    {
        public CustomComboBox()
        {
            InitializeComponent();
        }

		private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			// Leaving the request unhandled during Up or Down navigation lets the newly selected
			// item still scroll into view.
			if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
			{
				return;
			}
			e.Handled = true;
		}
    }
}
