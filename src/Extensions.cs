using System.Windows.Forms;

namespace FreqEZ_Band_Decoder
{
    static class Extensions
    {
        // Run the delegate on the control's own thread
        public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
    }
}
