using System;
using System.Windows.Threading;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Runs ScanIterationHandler about once a second on the thread that first starts it. The
    /// DispatcherTimer is created on the first Start.
    /// </summary>
    public class ScanTimer : IScanTimer
    {
        private DispatcherTimer _timer;

        public Action ScanIterationHandler { private get; set; }

        public bool ScanActive => _timer != null && _timer.IsEnabled;

        public bool Start()
        {
            if (ScanActive)
                return false;

            if (_timer == null)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                _timer.Tick += (sender, e) => ScanIterationHandler?.Invoke();
            }
            _timer.Start();
            return true;
        }

        public bool Stop()
        {
            if (!ScanActive)
                return false;

            _timer.Stop();
            return true;
        }
    }
}
