using System;
using System.Collections.Generic;
using System.Windows;

using LyncAddOn.ViewModel;

namespace LyncAddOn.View
{
    /// <summary>
    /// Lists the programs that can be shared and shares the one selected.
    /// </summary>
    public partial class SharedApplications : Window
    {
        private readonly SharedApplicationViewModel _viewModel = new SharedApplicationViewModel();

        public SharedApplications()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.RefreshAppListInfo();
        }

        private void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CurSelectedApp == null)
                return;

            ViewManager.Instance.GetContentSession().SharePrograms.Execute(
                new List<IntPtr> { new IntPtr(_viewModel.CurSelectedApp.HWND) });
            Close();
        }
    }
}
