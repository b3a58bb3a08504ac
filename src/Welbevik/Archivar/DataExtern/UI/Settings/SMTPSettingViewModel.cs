/*
 * Presents one SMTP server setting for editing, with required-field validation on host, port and
 * sender address. Every property reads through a setting that may be null: getters fall back to
 * null, 0 or false, and setters do nothing without a setting. Every change marks the view model
 * dirty. Changes to host, username and sender also refresh TabTitle and DisplayName, which are
 * built from them.
 */
#region Using Directives

using Archivar.UIBase.Settings.Extern;
using Welbevik.Archivar.Settings;
using Welbevik.Framework.UI.MVVM;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

#endregion

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	public class SMTPSettingViewModel : ValidatableViewModelBaseSlim, ISMTPSettingViewModel
	{
		#region Variables

		private SMTPSetting _setting;

		#endregion

		#region Constructors

		public SMTPSettingViewModel(SMTPSetting setting)
		{
			_setting = setting;
		}

		public SMTPSetting GetModel()
			=> _setting;

		#endregion

		#region Properties

		/// <summary>
		/// True when no setting was supplied, in which case all edits are dropped.
		/// </summary>
		public bool IsEmpty => _setting == null;

		public Guid Id
			=> _setting?.Id ?? Guid.Empty;

		[Required(ErrorMessage = "Der Host oder die IP-Adresse des SMTP-Servers darf nicht leer sein.")]
		public string HostOrIpAddress
		{
			get => _setting?.HostOrIpAddress;
			set
			{
				if (value == _setting?.HostOrIpAddress) return;

				if (_setting != null)
				{
					_setting.HostOrIpAddress = value;
					SetDirtyOnPropertyChanged(nameof(HostOrIpAddress));
					OnPropertyChanged(nameof(TabTitle));
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		[Required(ErrorMessage = "Der Port des SMTP-Servers darf nicht leer sein.")]
		public int Port
		{
			get => _setting?.Port ?? 0;
			set
			{
				// When _setting is null, comparing against a null int? gives false, so control
				// falls through to the null check below, which skips the write.
				if (value == _setting?.Port) return;

				if (_setting != null)
				{
					_setting.Port = value;
					SetDirtyOnPropertyChanged(nameof(Port));
				}
			}
		}

		[Required(ErrorMessage = "Die Mailadresse des Absenders darf nicht leer sein.")]
		public string SenderEmailAddress
		{
			get => _setting?.SenderEmailAddress;
			set
			{
				if (value == _setting?.SenderEmailAddress) return;

				if (_setting != null)
				{
					_setting.SenderEmailAddress = value;
					SetDirtyOnPropertyChanged(nameof(SenderEmailAddress));
					OnPropertyChanged(nameof(TabTitle));
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public string Username
		{
			get => _setting?.Username;
			set
			{
				if (value == _setting?.Username) return;

				if (_setting != null)
				{
					_setting.Username = value;
					SetDirtyOnPropertyChanged(nameof(Username));
					OnPropertyChanged(nameof(TabTitle));
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public string Password
		{
			get => _setting?.Password;
			set
			{
				if (value == _setting?.Password) return;

				if (_setting != null)
				{
					_setting.Password = value;
					SetDirtyOnPropertyChanged(nameof(Password));
				}
			}
		}

		public bool IsSSL
		{
			get => _setting?.IsSSL ?? false;
			set
			{
				if (value == _setting?.IsSSL) return;

				if (_setting != null)
				{
					_setting.IsSSL = value;
					SetDirtyOnPropertyChanged(nameof(IsSSL));
				}
			}
		}

		public string TabTitle
		{
			get
			{
				// An empty host yields the placeholder title, even when a username or sender is
				// set.
				if (!string.IsNullOrEmpty(HostOrIpAddress)) return DisplayName;

				return "Neuer SMTP-Server";
			}
		}

		public override string DisplayName
		{
			get
			{
				// The name is the host plus the username in brackets, or else the host plus the
				// sender address. For host "hostA" and username "userB" the result is "hostA
				// (userB)". Without a host the name is empty.
				if (!string.IsNullOrEmpty(HostOrIpAddress))
				{
					string name = HostOrIpAddress;

					if (!string.IsNullOrEmpty(Username))
					{
						name += $" ({ Username })";
					}
					else if (!string.IsNullOrEmpty(SenderEmailAddress))
					{
						name += $" ({ SenderEmailAddress })";
					}

					return name;
				}

				return "";
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Explicit interface member that forwards to the base validation, so callers holding only
		/// ISMTPSettingViewModel can trigger it.
		/// </summary>
		Task ISMTPSettingViewModel.ValidateAsync()
			=> base.ValidateAsync();

		#endregion
	}
}
