/*
 * Holds the state shared by the parts of BaseRecordForm: add-on services saved with the record,
 * the change, load and error flags, and the editor-loading overlay with its timeout.
 */
using System.Collections.Generic;
using Velsabex.Services.Interfaces;
using JalriTo;
using DevExpress.XtraSplashScreen;

namespace Velsabex.Controls;

public partial class BaseRecordForm<T>:ABaseRecordForm<T> where T: BaseModel
{
    protected List<IRecordFormAddService> RecordAdds = [];
    protected bool HasRecordChanged;
    protected bool ShallLoadRecord;
    private bool _isErrorOccured;
    private bool _closeAnswered;

    private IOverlaySplashScreenHandle? _editorsLoadingHandle;
    private System.Windows.Forms.Timer? _editorsLoadingTimeout;
}
