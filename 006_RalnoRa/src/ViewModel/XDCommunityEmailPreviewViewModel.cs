// Stand-in for the makers' community site (not part of this program, as EntityContactsViewModel.CreateUser tells):
// the preview of the e-mail that site sends its users (a user made, a password reset). Nothing is sent from here:
// every user's answer is that the e-mail was not sent.
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The e-mail preview of the community menu (XDCommunityEmailPreviewView): its text, edited before sending, and
    /// the users it goes to (the first one is the example shown). The community site is not here, so SendEmail
    /// answers ErrorSending (ErrorSendingTest for a test) for each user.
    /// </summary>
    public class XDCommunityEmailPreviewViewModel : BindableBase
    {
        private readonly List<XDCommunityUser> _users;
        private string _htmlBody;

        public XDCommunityEmailPreviewViewModel(XDCommunityEmailType emailType, List<XDCommunityUser> users, string htmlBody, bool test)
        {
            EmailType = emailType;
            _users = users ?? new List<XDCommunityUser>();
            _htmlBody = htmlBody ?? string.Empty;
            Test = test;
        }

        public XDCommunityEmailType EmailType { get; private set; }

        /// <summary>A test sends to the example user only.</summary>
        public bool Test { get; private set; }

        public string HtmlBody
        {
            get { return _htmlBody; }
            set { _htmlBody = value; RaisePropertyChanged("HtmlBody"); }
        }

        public XDCommunityUser ExampleContact => _users.FirstOrDefault();

        /// <summary>Each user's answer, by the user's id number.</summary>
        public Dictionary<int, XDUserStatus> SendEmail()
        {
            IEnumerable<XDCommunityUser> users = Test ? _users.Take(1) : _users;
            return users.ToDictionary(x => x.IdNumber, x => Test ? XDUserStatus.ErrorSendingTest : XDUserStatus.ErrorSending);
        }
    }

    /// <summary>A user of the community site: the contact it was made for.</summary>
    public class XDCommunityUser
    {
        public int IdNumber { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
