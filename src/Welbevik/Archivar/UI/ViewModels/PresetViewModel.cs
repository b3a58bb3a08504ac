/*
 * Lets one mandant preset be edited and validated, writing each change straight into the wrapped
 * MandantPreset and marking the view model dirty. The selected approval group and SMTP setting are
 * held here as view-model objects, while the preset stores only their Id or Guid. The Reset and
 * Set methods let the owner clear or restore those objects without marking anything dirty. A
 * change to the default flag is reported to the owner through the callback given to the
 * constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Archivar.UIBase.Settings.Extern;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.UI.MVVM;
using Welbevik.Archivar.Presets;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class PresetViewModel : ValidatableViewModelBaseSlim
    {        
        IDepartmentViewModel _selectedGroup;
        ISMTPSettingViewModel _smtpSetting;

        MandantPreset _mandantPreset;
        /// <summary>
        /// Receives the new default flag and this instance whenever IsDefaultMandant actually
        /// changes.
        /// </summary>
        Action<Boolean, PresetViewModel> _onDefaultMandantChanged;

        public PresetViewModel(MandantPreset mandantPreset, Action<Boolean, PresetViewModel> onDefaultMandantChanged)
        {
            // Both arguments are required; a null argument throws here instead of failing later on
            // first use.
            _mandantPreset = mandantPreset ?? throw new ArgumentNullException();
            _onDefaultMandantChanged = onDefaultMandantChanged ?? throw new ArgumentNullException();
        }

        public MandantPreset GetModel() => _mandantPreset;

        /// <summary>
        /// Clears the group both in the preset and in the bound selection without marking the
        /// preset dirty, storing the same Id 0 that the SelectedApprovalGroup setter uses for no
        /// selection.
        /// </summary>
        public void ResetGroup()
        {
            SetGroupId(0);
            SetSelectedGroup(null);
        }

        public void SetGroupId(Int32 Id)
        {
            _mandantPreset.SelectedApprovalGroupId = Id;
        }

        /// <summary>
        /// Replaces the cached group object and refreshes its binding without touching the stored
        /// Id or the dirty state; it always returns true.
        /// </summary>
        public Boolean SetSelectedGroup(IDepartmentViewModel group)
        {
            _selectedGroup = group;
            OnPropertyChanged("SelectedApprovalGroup");
            return true;
        }

        public void ResetSMTP()
        {
            _mandantPreset.SelectedSMTPSettingGuid = default(Guid?);
            SetSelectedSMTP(null);
        }

        public Boolean SetSelectedSMTP(ISMTPSettingViewModel smtp)
        {
            _smtpSetting = smtp;
            OnPropertyChanged("SelectedApprovalSMTP");
            return true;
        }

        public Guid? SelectedSMTPId => _mandantPreset.SelectedSMTPSettingGuid;

        public Int32 SelectedGroupId => _mandantPreset.SelectedApprovalGroupId;

        public Boolean IsDefaultMandant                         
        { 
            get => _mandantPreset.IsDefaultMandant;
            set
            {
                // Assigning the same value does nothing, so the callback and the dirty marking
                // fire only on a real change.
                if (value == _mandantPreset.IsDefaultMandant)
                    return;

                _mandantPreset.IsDefaultMandant = value;
                // The owner is called after the preset has been updated, so it already sees the
                // new value there.
                _onDefaultMandantChanged(value, this);
                SetDirtyOnPropertyChanged();
            }
        }

        [Required(ErrorMessage = "der Anzeige Name darf nicht leer sein.")]
        public String Name                                      
        { 
            get => _mandantPreset.Name;
            set
            {
                if (value == _mandantPreset.Name)
                    return;

                _mandantPreset.Name = value;
                SetDirtyOnPropertyChanged();
                // TabTitle is derived from Name, so its binding must be refreshed whenever Name
                // changes.
                OnPropertyChanged("TabTitle");
            }
        }

        public String TabTitle
        {
            get
            {
                // For example, a null or empty Name shows "Neuer Mandant" until a name is entered.
                if (!String.IsNullOrEmpty(Name))
                    return Name;
                else
                    return "Neuer Mandant";
            }
        }

        [Required(ErrorMessage = "der Pfad zum PELRIRO-Mandant darf nicht leer sein.")]        
        public String MandantPath                               
        {         
            get => _mandantPreset.MandantPath;
            set
            {
                if (value == _mandantPreset.MandantPath)
                    return;

                _mandantPreset.MandantPath = value;
                SetDirtyOnPropertyChanged(); 
            }
        }
        
        public String AlternateFilingPath                       
        { 
            get => _mandantPreset.AlternateFilingPath; 
            set
            {
                if (value == _mandantPreset.AlternateFilingPath)
                    return;

                _mandantPreset.AlternateFilingPath = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public String DefaultInputPath                          
        { 
            get => _mandantPreset.DefaultInputPath; 
            set
            {
                if (value == _mandantPreset.DefaultInputPath)
                    return;

                _mandantPreset.DefaultInputPath = value;
                SetDirtyOnPropertyChanged();
            }
        }
        
        public String MandantPassword                           
        { 
            get => _mandantPreset.MandantPassword;
            set
            {
                if (value == _mandantPreset.MandantPassword)
                    return;

                _mandantPreset.MandantPassword = value;
                SetDirtyOnPropertyChanged("MandantPassword");
            }
        }

        public IDepartmentViewModel SelectedApprovalGroup       
        { 
            get => _selectedGroup;
            set
            {
                // An entry whose IsEmpty is true counts as no selection, so choosing it clears the
                // group and stores Id 0 in the preset.
                if (value != null && value.IsEmpty)
                    value = null;

                if (value == _selectedGroup)
                    return;

                _mandantPreset.SelectedApprovalGroupId = (value == null) ? 0 : value.Id;
                _selectedGroup = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public ISMTPSettingViewModel SelectedApprovalSMTP       
        { 
            get => _smtpSetting;
            set
            {
                // Same normalisation as for the group: choosing an empty entry sets the stored
                // Guid back to null.
                if (value != null && value.IsEmpty)
                    value = null;

                if (value == _smtpSetting)
                    return;

                _mandantPreset.SelectedSMTPSettingGuid = (value == null) ? default(Guid?) : value.Id;
                _smtpSetting = value;
                SetDirtyOnPropertyChanged();
            }
        }

        public Boolean IsNotArchived                            => !_mandantPreset.IsArchived;
        
    }
}
