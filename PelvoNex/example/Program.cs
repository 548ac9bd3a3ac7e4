/*
 * Shows ChannelNumEditor in a window with three sample channels, one of them numbered -1. When the
 * editor reports it has closed, the handler prints the result and each returned channel's
 * frequency, name and number. It then closes the window, which ends Run.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PelvoNex.Example
{
    // Hosts ChannelNumEditor with a few channels and prints what ChannelNumEditorClosed hands back.
    class Program
    {
        [STAThread]
        static void Main()
        {
            List<ChannelEditorParam> channels = new List<ChannelEditorParam>
            {
                new ChannelEditorParam { Frequency = 11720000, Name = "News", Number = 7 },
                new ChannelEditorParam { Frequency = 11760000, Name = "Sport", Number = 8 },
                new ChannelEditorParam { Frequency = 11800000, Name = "Radio X", Number = -1 },
            };
            ChannelNumEditor editor = new ChannelNumEditor(channels);
            Window window = new Window { Title = "Channel numbers", Content = editor, Width = 320, Height = 300 };
            editor.ChannelNumEditorClosed += delegate (object sender, ReturnEventArgs args)
            {
                Console.WriteLine("Result: " + args.Result);
                // The channels print only when Data is a ChannelNumData; null or other data prints
                // the result alone.
                ChannelNumData data = args.Data as ChannelNumData;
                if (data != null)
                {
                    foreach (ChannelEditorParam c in data.ChannelsParam)
                        Console.WriteLine("{0} {1} {2}", c.Frequency, c.Name, c.Number);
                }
                window.Close();
            };
            new System.Windows.Application().Run(window);
        }
    }
}
