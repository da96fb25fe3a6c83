/*
 * Groups parameter values, messages, parameters left empty, two table models and signature marks
 * keyed by string. All members are auto-properties except those of ParameterValueModel, whose
 * setters return early on an equal value and otherwise raise a change notification. No list or
 * dictionary is initialized here, so each stays null until assigned.
 */
using JalriTo.Sign;
using System;
using System.Collections.Generic;
using System.Security;

namespace JalriTo.Parameters
{
    public class ParametersResultModel
    {
        public List<ParameterValueModel> Parameters { get; set; }

        public List<ParameterResultMessageModel> Messages { get; set; }

        /// <summary>
        /// Незаполненные параметры
        /// </summary>
        public List<ParameterModel> EmptyParameters { get; set; }

        public GaugesTableModel GaugesTable { get; set; }
        public IndicatorsTableModel IndicatorsTable { get; set; }

        /// <summary>
        /// Keys use the default string comparer, which is ordinal and case-sensitive.
        /// </summary>
        public Dictionary<string, SignatureMarkModel> SignatureMarks { get; set; }
    }

    public class ParameterResultMessageModel
    {
        public ParameterResultMessageType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class ParameterValueModel : BaseEntityParameterModel, INotApplicableRow
    {
        public bool NotApplicable { get => notApplicable; set { if (notApplicable == value) return; notApplicable = value; RaisePropertyChanged(nameof(NotApplicable)); } }
        /// <summary>
        /// False until set, and the setter notifies only on an actual change.
        /// </summary>
        private bool notApplicable;

        public SourceType SourceType { get => sourceType; set { if(sourceType == value) return; sourceType = value; RaisePropertyChanged(nameof(SourceType)); } }
        private SourceType sourceType;


        /// <summary>
        /// string.Equals is ordinal here, so changing only letter case still raises a notification.
        /// </summary>
        public string Tag { get => tag; set { if (string.Equals(tag, value)) return; tag = value; RaisePropertyChanged(nameof(Tag)); } }
        private string tag;

        public string Filename { get => filename; set { if (string.Equals(filename, value)) return; filename = value; RaisePropertyChanged(nameof(Filename)); } }
        private string filename;

        public string ParameterPath { get => parameterPath; set { if (string.Equals(parameterPath, value)) return; parameterPath = value; RaisePropertyChanged(nameof(ParameterPath)); } }
        private string parameterPath;
    }
}
