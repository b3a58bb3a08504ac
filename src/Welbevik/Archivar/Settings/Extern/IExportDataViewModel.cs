/*
 * Contract for editing export settings: an active flag, a path that may be a web URL, optional
 * credentials and a folder-picker command. It also covers change tracking, async validation, and
 * GetModel, which produces the ExportFilingData.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welbevik.Archivar.Settings.Extern
{
    public interface IExportDataViewModel
    {
        ExportFilingData GetModel();
        
        bool IsActive { get; set; }
        
        bool IsWebUrl { get; set; }
        
        string Path { get; set; }
        
        string OptionalUsername { get; set; }
        
        string OptionalPassword { get; set; }
        
        ICommand ChooseFolderCommand { get; }

        bool HasErrors { get; }
        
        bool IsChanged { get; }

        void AcceptChanges();

        Task ValidateAsync();

        event PropertyChangedEventHandler PropertyChanged;
    }

    
}
