using System;
using Gtk;

namespace Client
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Init();
        }
    }
}
