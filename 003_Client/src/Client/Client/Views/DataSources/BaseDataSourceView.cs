/*
 * Base for data source editor views, wrapping a native Gtk box; Save reports success unless a
 * subclass overrides it.
 */
using System;
using Gtk;

namespace Client.Views.DataSources
{
    public class BaseDataSourceView : Gtk.Box
    {
        protected BaseDataSourceView(IntPtr raw) : base(raw)
        {            
        }

        public virtual bool Save()
        {
            return true;
        }
    }
}
