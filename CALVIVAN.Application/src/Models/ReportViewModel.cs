/*
 * Shows a report for the kind saved in storage. On view load it maps the stored kind to a header
 * and a core report kind, then builds the report on a background task. When the build finishes, it
 * either shows the exception message as an error, or stores the file name and bytes and raises
 * ReportOpened. It then sends a generated-report statistics message if the result says the report
 * was generated. The save and print callbacks send a statistics message tagged with the same
 * report kind.
 */
using System;
using System.Threading.Tasks;
using APTAT.Core.CMC;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Services;
using APTAT.Core.CMC.Request;

namespace CALVIVAN.Application.Models
{
    public class ReportViewModel : ViewModel
    {
        private IStorageService _storage;
        private IAptService _aptService;
        public event EventHandler ReportOpened;

        public byte[] DocumentBytes { get; set; }

        private string _header = string.Empty;
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }

        public APTAT.Core.CMC.ReportKind ReportKind { get; private set; }

        public string FileName { get; private set; }

        public ReportViewModel(IAptService aptService, IStorageService storage)
            : base()
        {
            _aptService = aptService;
            _storage = storage;
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);

            // Each stored kind and its Valkyrie variant map to one core kind. A stored kind that
            // matches no pair leaves Header and ReportKind unchanged, while the build below still
            // receives the stored kind.
            Services.ReportKind kind = _storage.GetValue<Services.ReportKind>("ReportKind", false);
            if(kind == Services.ReportKind.DetailedPerProgram || kind == Services.ReportKind.DetailedPerProgramWithValkyrie)
            {
                Header = "Per-Program Report";
                ReportKind = APTAT.Core.CMC.ReportKind.PerProgram;
            }
            else if(kind == Services.ReportKind.DetailedPerDevice || kind == Services.ReportKind.DetailedPerDeviceWithValkyrie)
            {
                Header = "Per-Device Report";
                ReportKind = APTAT.Core.CMC.ReportKind.PerDevice;
            }
            else if(kind == Services.ReportKind.Executive || kind == Services.ReportKind.ExecutiveWithValkyrie)
            {
                Header = "Executive Report";
                ReportKind = APTAT.Core.CMC.ReportKind.Executive;
            }

            IsBusy = true;
            // The continuation after the await has no synchronization context inside Task.Run, so
            // OnBuildReportCompleted runs on a thread-pool thread rather than on the thread that
            // loaded the view.
            Task.Run(async () =>
                           {
                               BuildReportResult res = await _aptService.BuildReportAsync(kind);
                               OnBuildReportCompleted(res);
                           });
        }

        private void OnBuildReportCompleted(BuildReportResult result)
        {
            IsBusy = false;

            if (result.Exception != null)
            {
                // Every failure is shown to the user.
                Error = result.Exception.Message;
                HasErrors = true;
                return;
            }

            // FileName and DocumentBytes are assigned before ReportOpened is raised, so handlers
            // can read them at once.
            FileName = result.FileName;
            DocumentBytes = result.DocumentBytes;
            
            if (ReportOpened != null)
                ReportOpened(this, EventArgs.Empty);

            //Send statistics message
            if (result.IsGenerated)
                AppMessages.CMCStatisticsMessages<IReportGeneratedRequest>.Send(request => request.ReportKind = ReportKind);
        }

        /// <summary>
        /// Save and print report the ReportKind that InvokeViewLoaded set, and differ only in the
        /// ReportAction value.
        /// </summary>
        public void OnSaveReportCompleted()
        {            
            //Send statistics message
            AppMessages.CMCStatisticsMessages<IReportPrintedOrSavedRequest>.Send(request =>
                {
                    request.ReportKind = ReportKind;
                    request.ReportAction = ReportAction.Save;
                });
        }

        public void OnPrintReportCompleted()
        {            
            //Send statistics message
            AppMessages.CMCStatisticsMessages<IReportPrintedOrSavedRequest>.Send(request =>
            {
                request.ReportKind = ReportKind;
                request.ReportAction = ReportAction.Print;
            });
        }
    }
}
