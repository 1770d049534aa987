/*
 * Starts the Windows Forms application. The controller gets the main window as its mediator before
 * Startup runs, and the window attaches the main view model only after that. Command-line
 * arguments are handled before the message loop starts.
 */
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.View;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Windows.Forms;

namespace AlveFen.Product.Schulzeit
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            var controller = SztAppController.GetInstance();
            var window = new SztMainWindow();
            controller.UIMediator = window;
            window.CreateControl();

            controller.Startup();
            window.Attach(SztMainViewModel.GetInstance());
            controller.ExecuteCommandLineArgs(args);

            Application.Run(window);
        }
    }
}
