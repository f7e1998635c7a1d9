/*
 * Shows the bundled third-party acknowledgements text: the constructor reads it once from an
 * embedded resource into Acknowledgements, and BackCommand closes the modal page.
 */
using Prism.Navigation;
using System;
using System.IO;
using System.Reflection;
using ObtaRen.Utils;

namespace IxreTix.ViewModels
{
    public class ThirdPartyLibrariesPageViewModel : ViewModelBase
    {
        private Utils.SafeDelegateCommand _backCommand;
        public Utils.SafeDelegateCommand BackCommand
        {
            get { return _backCommand; }
            set { if (object.Equals(_backCommand, value)) return; _backCommand = value; OnPropertyChanged(nameof(BackCommand)); }
        }

        private string _acknowledgements;
        public string Acknowledgements
        {
            get { return _acknowledgements; }
            set { if (string.Equals(_acknowledgements, value, StringComparison.Ordinal)) return; _acknowledgements = value; OnPropertyChanged(nameof(Acknowledgements)); }
        }

        public ThirdPartyLibrariesPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Utils.SafeDelegateCommand(OnGoBack);
            Acknowledgements = GetAcknowledgements();
        }

        private void OnGoBack()
        {
            navigationService.GoBackAsync(useModalNavigation: true);
        }

        /// <summary>
        /// Reads the whole embedded text file from this class's assembly. The manifest name must
        /// match the resource's namespace-qualified path exactly. If it does not,
        /// GetManifestResourceStream returns null, the StreamReader constructor throws, and the
        /// catch logs the error and returns the placeholder "Could not load", so the page still has
        /// text to show.
        /// </summary>
        private string GetAcknowledgements()
        {
            try
            {
                var assembly = typeof(ThirdPartyLibrariesPageViewModel).GetTypeInfo().Assembly;
                var resourceName = "IxreTix.Resources.acknowledgements.txt";

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get acknowledgements", ex, recordToCrashlytics: true);
                return "Could not load";
            }
        }
    }
}
