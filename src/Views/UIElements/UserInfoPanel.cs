using System;
using System.Windows.Forms;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;
using TestdocViewer.Resources;

namespace TestdocViewer.Views.UIElements
{
    /// <summary>
    /// The user infos of the loaded test; an edited value goes to the application service.
    /// </summary>
    public class UserInfoPanel : Panel
    {
        #region Construction

        public UserInfoPanel(IEventAggregator eventAggregator, LanguageReader languageReader, IApplicationService appService)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (languageReader == null) throw new ArgumentNullException("languageReader");
            if (appService == null) throw new ArgumentNullException("appService");

            LanguageReader = languageReader;
            AppService = appService;

            Grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            Grid.Columns.Add("Name", "");
            Grid.Columns.Add("Value", "");
            Grid.Columns[0].ReadOnly = true;
            Grid.CellValueChanged += OnCellValueChanged;
            Controls.Add(Grid);

            ReadCaptions();
            LanguageReader.LanguageChanged += (sender, e) => ReadCaptions();
            eventAggregator.GetEvent<TestLoadedEvent>().Subscribe(OnTestLoaded);
            eventAggregator.GetEvent<TestsUnloadedEvent>().Subscribe(ltds => Grid.Rows.Clear());
        }

        #endregion

        #region Properties

        private LanguageReader LanguageReader { get; set; }
        private IApplicationService AppService { get; set; }
        private DataGridView Grid { get; set; }
        private bool Filling { get; set; }

        #endregion

        #region Private Methods

        private void OnTestLoaded(LoadedTestDto ltd)
        {
            Filling = true;
            Grid.Rows.Clear();
            foreach (var userInfo in AppService.GetUserInfos(ltd.TestId))
            {
                Grid.Rows.Add(userInfo.Name, userInfo.Value);
            }

            Filling = false;
        }

        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!Filling && e.RowIndex >= 0)
            {
                var row = Grid.Rows[e.RowIndex];
                AppService.SetUserInfo((string)row.Cells[0].Value, (string)row.Cells[1].Value ?? "");
            }
        }

        private void ReadCaptions()
        {
            Grid.Columns[0].HeaderText = LanguageReader.ReadLabels("IDNAME").Label;
            Grid.Columns[1].HeaderText = LanguageReader.ReadLabels("IDVALUE").Label;
        }

        #endregion
    }
}
