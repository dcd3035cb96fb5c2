/*
 * Groups several preference pages in a GTK Stack under one title. Each page's Name becomes its
 * stack child name and its Title becomes the switcher label. Save and Cancel are passed on to the
 * child pages in stack order.
 */
using Client.Controls;
using Client.Helpers;
using Client.Loader;
using Daldevel.RemoteDesktopManager;
using Gtk;
using System;
using Client.Interfaces;

namespace Client.Views.Preferences
{
    public class PagedPreferencesView : BasePreferencesView
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Stack stkSettings;
#pragma warning restore CS0649

        public PagedPreferencesView(string title, params BasePreferencesView[] pages) : this(title, pages, BuilderHelper.CreateBuilder("Views.Preferences.PagedPreferencesView"))
        {
        }

        private PagedPreferencesView(string title, BasePreferencesView[] pages, Builder builder) : base(
            builder.GetObject("PagedPreferencesView").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Title = title;

            // At least one page must be passed, since the first stack child is indexed right after
            // this loop.
            foreach (var page in pages)
            {
                stkSettings.AddTitled(page, page.Name, page.Title);
            }

            // workaround to Rebex compatibility issue with RDM gui loader
            stkSettings.Children[0].Visible = false;
            stkSettings.Children[0].Visible = true;
            stkSettings.VisibleChild = stkSettings.Children[0];
        }

        public bool Save()
        {
            foreach (Widget widget in stkSettings.Children)
            {
                //widget was probably initialied via xml. all widget should implement isettingpage
                if ((widget as ISettingPage)?.Save() == false)
                {
                    return false;
                }
            }

            return true;
        }

        public override void Cancel()
        {
            foreach (Widget widget in stkSettings.Children)
            {
                (widget as BasePreferencesView)?.Cancel();
            }
        }
    }
}
