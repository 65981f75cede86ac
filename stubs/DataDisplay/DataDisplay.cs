// Stand-in for the DataDisplay plugin (an LED data display): lays a message out on its 2 rows of 16 characters.
using System;
using System.Collections.Generic;
using Unity_Common_Lib;

namespace DataDisplay
{
    /// <summary>
    /// Answers "led_show TEXT" (from datadisplay_led, or as a keyword through the plugin manager) with "1" and the
    /// rows shown, or "0" and the reason; other keywords are not its own (null).
    /// </summary>
    public class DataDisplayPlugin : IPlugin
    {
        public const string Keyword = "led_show";
        public const int Rows = 2, Columns = 16;

        private IPluginManager manager;
        private LogDelegate log;
        private bool interested;

        public string name => "DataDisplay";
        public string version => "1.0";
        public bool enabled { get; set; }

        public void init(IPluginManager manager, LogDelegate log)
        {
            this.manager = manager;
            this.log = log;
        }

        public void execute()
        {
            if (!interested)
                manager.RegisterCommandInterest(this);
            interested = true;
            log?.Invoke("DataDisplay started", LOG_TYPE.INFO);
        }

        public void dispose(IPluginManager manager)
        {
            if (interested)
                manager.DeRegisterCommandInterest(this);
            interested = false;
        }

        public string executeCommand(string[] command)
        {
            if (command.Length == 0 || !command[0].Equals(Keyword, StringComparison.OrdinalIgnoreCase))
                return null;

            // Upper-case words wrapped into rows; a word longer than a row is cut into pieces.
            List<string> rows = new List<string>();
            string row = "";
            foreach (string word in string.Join(" ", command, 1, command.Length - 1).ToUpperInvariant()
                         .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                for (string rest = word; rest != ""; rest = rest.Length > Columns ? rest.Substring(Columns) : "")
                {
                    string piece = rest.Length > Columns ? rest.Substring(0, Columns) : rest;
                    if (row != "" && row.Length + 1 + piece.Length <= Columns)
                        row += " " + piece;
                    else
                    {
                        if (row != "") rows.Add(row);
                        row = piece;
                    }
                }
            }
            if (row != "") rows.Add(row);

            if (rows.Count == 0)
                return "0No text to show";
            if (rows.Count > Rows)
                return "0Text needs " + rows.Count + " rows, the display has " + Rows + " of " + Columns;
            return "1" + string.Join("/", rows);
        }
    }
}
