/*
 * Registers a trackpad view into a named Prism region once the module initializes, using the
 * region manager the container injects; also defines a user control that only loads its markup.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace TrackpadModule
{
    public class TrackpadModule1 : IModule
    {
        readonly IRegionManager regionManager;
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Prism view discovery adds TrackpadView whenever a region named "TrackpadRegion" is
            // created, so the region may appear later.
            regionManager.RegisterViewWithRegion("TrackpadRegion", typeof(TrackpadView));
        }

        public TrackpadModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }



    public partial class TrackpadSingleCell : UserControl
    {
        public TrackpadSingleCell()
        {
            // Loads the control's XAML-defined content.
            InitializeComponent();
        }
        public void CreateCustomPanel()
        {
        }
    }

}
