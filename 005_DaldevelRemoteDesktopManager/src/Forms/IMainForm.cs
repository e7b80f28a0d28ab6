/*
 * Combines the form, connection source and filter contracts for the main window. It adds filter
 * control, refreshing of views, data sources, repositories and the dashboard, lock and unlock,
 * data source selection by Guid, and updates marking entries connected or disconnected.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using Client;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface IMainForm : IForm, IConnectionSource, IFilter
    {
        /// <summary>
        /// Filter can be set here, while FilterText inherited from IFilter is read-only.
        /// </summary>
        string Filter { get; set; }
        void ApplyFilter();
        bool CanFocusFilter();
        void CheckForUpdate();
        ITreeConnectionSource CurrentAllConnectionTree { get; }
        bool ExecutingFirstLoad { get; set; }
        void DisableSetControlStates();
        /// <summary>
        /// Paired with DisableSetControlStates. The optional argument defaults to true.
        /// </summary>
        void EnableSetControlStates(bool shouldSetControlStates = true);
        void FocusFilter();
        void LoadAllConnectionView(bool saveState = true);
        void Lock();
        /// <summary>
        /// Unlike LoadAllConnectionView, saveState and checkOnline must be passed; only forced
        /// defaults to true.
        /// </summary>
        void RefreshAllConnectionView(bool saveState, bool checkOnline, bool forced = true);
        void RefreshDataSources();
        void RefreshDashboard();
        void RefreshRepositories();
        void RefreshSelectedDataSource();
        void SelectDataSource(Guid dataSourceId);
        void SetControlStates();
        void ShowSearch(bool forceShow);
        /// <summary>
        /// Unlock returns a bool, while Lock returns nothing.
        /// </summary>
        bool Unlock();
        void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName);
        void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName);
        ITreeConnectionSource TreeSource { get; }
    }
}
