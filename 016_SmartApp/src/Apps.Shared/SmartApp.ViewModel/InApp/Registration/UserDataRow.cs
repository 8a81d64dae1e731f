/*
 * Holds the fixed display data for one row of user details: two text lines, the account type, the
 * recipient info and whether an arrow is shown.
 */
using System;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Services.Registration;

namespace SmartApp.ViewModel.InApp.Registration
{
    public class UserDataRow
    {
        public UserDataRow(string firstLine, string secondLine, AccountType accountType, RecipientInfo recipientInfo, bool isRightArrowVisible)
        {
            // Each row gets a fresh Guid, so rows with identical content still have distinct ids.
            Id = Guid.NewGuid();
            FirstLine = firstLine;
            SecondLine = secondLine;
            AccountType = accountType;
            RecipientInfo = recipientInfo;
            IsRightArrowVisible = isRightArrowVisible;
        }

        public Guid Id { get; }
        public string FirstLine { get; }
        public string SecondLine { get; }
        public AccountType AccountType { get; }
        public RecipientInfo RecipientInfo { get; }
        public bool IsRightArrowVisible { get; }
    }
}
