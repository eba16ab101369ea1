using System.ComponentModel;
using System.Text.RegularExpressions;
using CentralServer.ServiceContracts;

namespace Garvanex.Wizards.Infrastructure {
	/// <summary>
	/// The form of a free Full HD or trial licence request: who asks for it. A name and a valid
	/// e-mail address are required, the company is optional.
	/// </summary>
	public class RequestFormViewModel : INotifyPropertyChanged {
		static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		string _company;
		string _email;
		string _name;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Company {
			get { return _company; }
			set { SetProperty(ref _company, value, "Company"); }
		}

		public string Email {
			get { return _email; }
			set { SetProperty(ref _email, value, "Email"); }
		}

		public string Name {
			get { return _name; }
			set { SetProperty(ref _name, value, "Name"); }
		}

		public FreeFullHdRequestForm CreateFreeFullHdRequestForm() {
			return new FreeFullHdRequestForm { Name = Name.Trim(), Company = string.IsNullOrWhiteSpace(Company) ? null : Company.Trim(), Email = Email.Trim() };
		}

		public bool Validate() {
			return !string.IsNullOrWhiteSpace(Name) && Email != null && EmailPattern.IsMatch(Email.Trim());
		}

		void SetProperty(ref string field, string value, string propertyName) {
			if (field == value) {
				return;
			}
			field = value;
			var handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
