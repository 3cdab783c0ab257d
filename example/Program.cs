// Does the plug-in's part for the page: startup arguments from key=value arguments, Page.xaml loaded,
// then one line of input at a time: name=text types into that text box, a bare name clicks that button.
using System;
using System.IO;
using System.Windows;
using System.Windows.Browser.Net;
using agLayoutDemo;
using agLayoutDemo.Controls;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (string arg in args)
                WebApplication.Current.StartupArguments[arg.Remove(arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
            Page page = WebApplication.Current.LoadPage(Path.Combine(AppContext.BaseDirectory, "Page.xaml"));
            Print(page);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (line.Contains('='))
                        ((TextBox)page.FindName(line.Remove(line.IndexOf('=')))).Text = line.Substring(line.IndexOf('=') + 1);
                    else
                        ((Button)page.FindName(line)).PerformClick();
                    SoapHttpClientProtocol.RunCallbacks();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
                Console.WriteLine("--");
                Print(page);
            }
        }

        /// <summary>
        /// Prints the visible controls, name and text, text boxes in brackets; nothing under a
        /// Collapsed panel.
        /// </summary>
        static void Print(Control control)
        {
            if (control.Visibility == Visibility.Collapsed)
                return;
            if (!(control is StackPanel || control is Page))
                Console.WriteLine((control.Name + " " + (control is TextBox ? "[" + control.Text + "]" : control.Text)).Trim());
            foreach (Control child in control.Children)
                Print(child);
        }
    }
}
