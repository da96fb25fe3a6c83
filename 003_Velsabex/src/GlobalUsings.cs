// Namespaces the program's files rely on without naming them.
global using System.ComponentModel;
global using System.ComponentModel.DataAnnotations;
global using System.Drawing;
global using System.Runtime.CompilerServices;
global using System.Windows.Forms;
global using DevExpress.XtraEditors;
global using DevExpress.XtraScheduler;
global using DriveType = JalriTo.Documents.DriveType;
global using StringSplitOptions = Velsabex.Utils.SplitOptions;
