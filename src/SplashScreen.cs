/*
 * Defines the product enum and a borderless, centered window whose label is the member name, such
 * as "LoopSimulator". A two-second timer closes the window on its first tick, which ends an
 * Application.Run message loop on it.
 */
using System.Windows.Forms;
using Startup;
using VelvoniaLicense;

namespace VelvoniaLicense
{
    public enum ProductID
    {
        LoopSimulator
    }
}

namespace VelvoniaSplashScreen
{
    /// <summary>
    /// A borderless window with the product's name that closes itself after two seconds.
    /// </summary>
    public class SplashScreen : Form
    {
        private readonly Timer timer = new Timer();

        public SplashScreen(ProductID product)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label();
            label.Text = product.ToString();
            Bootstrap.SetDock(label, DockStyle.Fill, 1, 2);
            Controls.Add(label);
            Bootstrap.SetInterval(timer, 2000, 3, 4);
            timer.Tick += delegate
            {
                // Disposing the timer first means no second tick reaches the closed form.
                timer.Dispose();
                Close();
            };
            timer.Start();
        }
    }
}
