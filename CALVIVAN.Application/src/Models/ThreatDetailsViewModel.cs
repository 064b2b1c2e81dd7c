using System;
using System.IO;
using CALVIVAN.Application.Services;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Shows details of a bad file
    /// </summary>
    public class ThreatDetailsViewModel : ViewModel
    {
        private IStorageService _storage;

        /// <summary>
        /// The filename being scanned
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }
        private string _fileName;

        /// <summary>
        /// Ths verdict as to whether this file is malware or not
        /// </summary>
        public string Verdict
        {
            get { return _verdict; }
            // Besides Verdict itself, this raises changes for Clean, Failed and Pending so that
            // bindings re-read them whenever the verdict is replaced.
            set
            {
                _verdict = value;
                RaisePropertyChanged(nameof(Verdict));
                RaisePropertyChanged(nameof(Clean));
                RaisePropertyChanged(nameof(Failed));
                RaisePropertyChanged(nameof(Pending));
            }
        }
        private string _verdict;

        /// <summary>
        /// Shows the size of the file
        /// </summary>
        public string Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }
        private string _size;

        /// <summary>
        /// The creation date of the file
        /// </summary>
        public DateTime Created
        {
            get { return _created; }
            set
            {
                _created = value;
                RaisePropertyChanged(nameof(Created));
            }
        }
        private DateTime _created;

        /// <summary>
        /// The modification date of the file
        /// </summary>
        public DateTime Modified
        {
            get { return _modified; }
            set
            {
                _modified = value;
                RaisePropertyChanged(nameof(Modified));
            }
        }
        private DateTime _modified;

        /// <summary>
        /// The time the file was last accessed
        /// </summary>
        public DateTime Accessed
        {
            get { return _accessed; }
            set
            {
                _accessed = value;
                RaisePropertyChanged(nameof(Accessed));
            }
        }
        private DateTime _accessed;

        /// <summary>
        /// The SHA1 hash of the file
        /// </summary>
        public string Hash
        {
            get { return _hash; }
            set
            {
                _hash = value;
                RaisePropertyChanged(nameof(Hash));
            }
        }
        private string _hash;

        /// <summary>
        /// The signer of the file
        /// </summary>
        public string Signer
        {
            get { return _signer; }
            set
            {
                _signer = value;
                RaisePropertyChanged(nameof(Signer));
            }
        }
        private string _signer;

        /// <summary>
        /// The description of the file
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }
        private string _description;

        /// <summary>
        /// Version information reported by the file
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged(nameof(Version));
            }
        }
        private string _version;

        /// <summary>
        /// Copyrighting information reported in the file
        /// </summary>
        public string Copyright
        {
            get { return _copyright; }
            set
            {
                _copyright = value;
                RaisePropertyChanged(nameof(Copyright));
            }
        }
        private string _copyright;

        /// <summary>
        /// Product name information reported in the file
        /// </summary>
        public string Product
        {
            get { return _product; }
            set
            {
                _product = value;
                RaisePropertyChanged(nameof(Product));
            }
        }
        private string _product;

        /// <summary>
        /// Whether the file is malware or not
        /// </summary>
        public bool IsMalware
        {
            get { return _isMalware; }
            set
            {
                _isMalware = value;
                RaisePropertyChanged(nameof(IsMalware));
            }
        }
        private bool _isMalware;

        /// <summary>
        /// Whether the file was sumbitted as unknown
        /// </summary>
        public bool IsUnknown
        {
            get { return _isUnknown; }
            // Besides IsUnknown, this also raises a change for Clean so that bindings re-read it.
            set
            {
                _isUnknown = value;
                RaisePropertyChanged(nameof(IsUnknown));
                RaisePropertyChanged(nameof(Clean));
            }
        }
        private bool _isUnknown;

        /// <summary>
        /// Whether the scan failed or not
        /// </summary>
        public bool Failed { get; set; }

        /// <summary>
        /// Whether the file was scanned as clean or not
        /// </summary>
        public bool Clean { get; set; }

        /// <summary>
        /// Whether the file is pending or not
        /// </summary>
        public bool Pending { get; set; }

        /// <summary>
        /// Whether the file is whitelisted or not
        /// </summary>
        public string IsWhitelisted
        {
            get { return _isWhitelisted; }
            set
            {
                _isWhitelisted = value;
                RaisePropertyChanged(nameof(IsWhitelisted));
            }
        }
        private string _isWhitelisted;

        /// <summary>
        /// The certainty that the file is malware or not
        /// </summary>
        public string MalwareProbability
        {
            get { return _malwareProbability; }
            set
            {
                _malwareProbability = value;
                RaisePropertyChanged(nameof(MalwareProbability));
            }
        }
        private string _malwareProbability;

        /// <summary>
        /// Create a new details view model with the specified storage service
        /// </summary>
        /// <param name="storage"></param>
        public ThreatDetailsViewModel(IStorageService storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// This fills every field from the item stored under "BadFile" each time the view loads.
        /// </summary>
        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            var badFile = _storage.GetValue<IThreatInfoItem>("BadFile", false);
            // With no stored item, every property keeps whatever value it held before, so the view
            // shows earlier or default data.
            if (badFile == null)
                return;
            IsMalware = badFile.IsMalware;
            IsUnknown = badFile.IsUnknown;
            Clean = badFile.Clean;
            Failed = badFile.Failed;
            Pending = badFile.Pending;
            // Verdict is set after Clean, Failed and Pending, so the change notifications its
            // setter raises for those flags are sent when they already hold this file's values.
            Verdict = badFile.VerdictString;
            // Only the last path segment is shown. A null name gives null, and in .NET Framework a
            // path holding invalid characters throws here.
            FileName = Path.GetFileName(badFile.Name);
            Size = badFile.BadFile.FileSizeFormatted;
            // DateTime.ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind
            // unchanged. Stored times are therefore shown in the machine's time zone.
            Created = badFile.BadFile.Created.ToLocalTime();
            Modified = badFile.BadFile.Modified.ToLocalTime();
            Accessed = badFile.BadFile.Accessed.ToLocalTime();
            // The null-conditional keeps a missing hash as null, so it reaches NAIfEmpty and shows
            // as "n/a" instead of throwing.
            Hash = NAIfEmpty(badFile.BadFile.Sha1?.ToUpper());
            Signer = NAIfEmpty(badFile.BadFile.Signer);
            Description = NAIfEmpty(badFile.BadFile.Description);
            Version = NAIfEmpty(badFile.BadFile.Version);
            Copyright = NAIfEmpty(badFile.BadFile.Copyright);
            Product = NAIfEmpty(badFile.BadFile.Product);
            // This is a display string rather than a bool, so the view shows "yes" or "no"
            // directly.
            IsWhitelisted = badFile.IsWhiteListed ? "yes" : "no";
            // Dividing by 100 turns a percentage into the fraction that the "P" format expects.
            // For example, 87 becomes 0.87 and shows as "87.00 %" in the current culture. With no
            // value the field is empty, not "n/a".
            MalwareProbability = badFile.MalwareProbabilityValue != null ? (badFile.MalwareProbabilityValue.Value / 100f).ToString("P") : "";
        }

        /// <summary>
        /// Null, empty and whitespace-only text all become "n/a". Any other text is returned
        /// unchanged, including surrounding spaces.
        /// </summary>
        private string NAIfEmpty(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return "n/a";
            return str; 
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
        }
    }
}
