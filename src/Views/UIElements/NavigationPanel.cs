using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;
using TestdocViewer.Resources;

namespace TestdocViewer.Views.UIElements
{
    /// <summary>
    /// The result list, as a combo box (ComboBoxes style) or a list on a tab (Tabbed style). It
    /// follows TestStockChangedEvent on the UI thread and publishes ShowTestEvent for the chosen
    /// entry; with ShowNonEvalOnly=SELECT a check box sets the rating filter.
    /// </summary>
    public class NavigationPanel : Panel
    {
        #region Construction

        public NavigationPanel(IEventAggregator eventAggregator, IConfiguration configuration, LanguageReader languageReader, bool tabbed)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (languageReader == null) throw new ArgumentNullException("languageReader");

            EventAggregator = eventAggregator;
            Configuration = configuration;
            LanguageReader = languageReader;
            // The panel must be constructed on the UI thread, because list updates are posted to
            // the context captured here.
            UiContext = SynchronizationContext.Current;
            // A sorted set keeps ids unique and ascending, so the list needs no sorting, only a
            // possible reversal.
            TestIds = new SortedSet<long>();
            // Only ShowAll starts unfiltered.
            UnratedOnly = configuration.ShowNonEvalOnly != eShowNonEvalOnlyType.ShowAll;

            if (tabbed)
            {
                // Without IntegralHeight the docked list fills the page exactly instead of
                // snapping to whole rows.
                var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
                list.SelectedIndexChanged += OnSelectedIndexChanged;
                List = list;
                Items = list.Items;
                ResultsPage = new TabPage();
                ResultsPage.Controls.Add(list);
                var tabs = new TabControl { Dock = DockStyle.Fill };
                tabs.TabPages.Add(ResultsPage);
                Controls.Add(tabs);
            }
            else
            {
                // DropDownList lets the user only pick a listed id, never type one.
                var comboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                comboBox.SelectedIndexChanged += OnSelectedIndexChanged;
                List = comboBox;
                Items = comboBox.Items;
                Controls.Add(comboBox);
            }

            if (configuration.ShowNonEvalOnly == eShowNonEvalOnlyType.AskUser)
            {
                // The box starts in the configured state and is the only way to change the filter
                // at runtime.
                UnratedOnlyBox = new CheckBox { Dock = DockStyle.Top, Checked = UnratedOnly };
                UnratedOnlyBox.CheckedChanged += OnUnratedOnlyChanged;
                Controls.Add(UnratedOnlyBox);
            }

            ReadCaptions();
            LanguageReader.LanguageChanged += (sender, e) => ReadCaptions();
            // Publishers may be on any thread, so each update is queued to the UI thread and runs
            // in the order it was posted.
            EventAggregator.GetEvent<TestStockChangedEvent>().Subscribe(tscd => UiContext.Post(state => OnTestStockChanged(tscd), null));
        }

        #endregion

        #region Properties

        private IEventAggregator EventAggregator { get; set; }
        private IConfiguration Configuration { get; set; }
        private LanguageReader LanguageReader { get; set; }
        private SynchronizationContext UiContext { get; set; }
        private SortedSet<long> TestIds { get; set; }
        private bool UnratedOnly { get; set; }
        private bool Updating { get; set; }
        private bool NoTestSelectable { get; set; }
        private ListControl List { get; set; }
        private IList Items { get; set; }
        private TabPage ResultsPage { get; set; }
        private CheckBox UnratedOnlyBox { get; set; }

        private bool IsOldestFirst
        {
            get
            {
                return Configuration.ResultListOrder == eResultListOrder.OldestFirst ||
                    (Configuration.ResultListOrder == eResultListOrder.NonEvalOldFirst && UnratedOnly);
            }
        }

        #endregion

        #region Private Methods

        private void OnTestStockChanged(TestStockChangesDto tscd)
        {
            if (tscd.Clear)
            {
                TestIds.Clear();
            }

            // Additions run before removals, so an id in both lists ends up absent. With Clear
            // set, the set is rebuilt from the added ids alone.
            TestIds.UnionWith(tscd.AddedResults);
            TestIds.ExceptWith(tscd.RemovedResults);

            // Updating suppresses OnSelectedIndexChanged while the items are rebuilt, so restoring
            // the selection does not publish ShowTestEvent again.
            Updating = true;
            // The selection is kept by id, not index, because positions shift. If the selected id
            // was removed, IndexOf gives -1 and nothing stays selected.
            var selected = List.SelectedIndex >= 0 ? Items[List.SelectedIndex] : null;
            Items.Clear();
            // Ids {3, 7, 9} list as 3, 7, 9 when oldest first, else as 9, 7, 3.
            foreach (var testId in IsOldestFirst ? TestIds : TestIds.Reverse())
            {
                Items.Add(testId);
            }

            List.SelectedIndex = selected == null ? -1 : Items.IndexOf(selected);
            Updating = false;

            // Told once each time the list becomes empty.
            if (TestIds.Count == 0 && !NoTestSelectable)
            {
                EventAggregator.GetEvent<NoTestSelectableEvent>().Publish("The result list is empty");
            }

            // This resets once the list has entries, so the next time it empties is reported
            // again.
            NoTestSelectable = TestIds.Count == 0;
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Updating && List.SelectedIndex >= 0)
            {
                // The items hold boxed longs, so the unboxing cast is exact.
                EventAggregator.GetEvent<ShowTestEvent>().Publish((long)Items[List.SelectedIndex]);
            }
        }

        private void OnUnratedOnlyChanged(object sender, EventArgs e)
        {
            // The list is not rebuilt here. Under NonEvalOldFirst, its order follows the new
            // filter only at the next TestStockChangedEvent.
            UnratedOnly = UnratedOnlyBox.Checked;
            EventAggregator.GetEvent<RatingFilterChangedEvent>().Publish(new RatingFilterDto(UnratedOnly));
        }

        private void ReadCaptions()
        {
            // Each caption exists only in some configurations, so the null checks pick the ones
            // present.
            if (ResultsPage != null)
            {
                ResultsPage.Text = LanguageReader.ReadLabels("IDRESULTS").Label;
            }

            if (UnratedOnlyBox != null)
            {
                UnratedOnlyBox.Text = LanguageReader.ReadLabels("IDUNRATEDONLY").Label;
            }
        }

        #endregion
    }
}
