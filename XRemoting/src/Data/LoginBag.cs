/*
 * Holds the user's credentials together with the state of a login that runs in steps. Members the
 * user fills in have public setters. Members for mode, step, character positions, server error
 * message and allowed retries are read-only to outside code and are set by the library through the
 * matching Internal properties.
 */
using System;

using XRemoting;
using XRemoting.Data;
using XRemoting.Commons;
using XRemoting.Commons.ConstantsAndEnumerations;


namespace XRemoting.Data
{
    public class LoginBag
    {
        private string userName;
        private string pin;
        private DateTime birthDay;

        private int firstCharacterPosition;
        private int secondCharacterPosition;
        private char firstCharacterOfPassword;
        private char secondCharacterOfPassword;
        private string tokenPassword;

        private LoginMode loginMode;
        private int loginStep;
        private string serverErrorMessage;
        private int numberOfAdmittedRetry;


        /// <summary>
        /// A new login always begins at step 1, and every other field starts at its default value.
        /// </summary>
        public LoginBag()
        {
            this.loginStep = 1;
        }


        public string UserName
        {
            get { return userName; }
            // Left-pads with '0' to at least eight characters, so "1234" becomes "00001234", and a
            // longer name is kept as is; a null value throws NullReferenceException.
            set { userName = value.PadLeft(8, "0".ToCharArray()[0]); }
        }

        public string Pin
        {
            get { return pin; }
            set { pin = value; }
        }

        public DateTime BirthDay
        {
            get { return birthDay; }
            set { birthDay = value; }
        }



        public int FirstCharacterPosition
        {
            get { return firstCharacterPosition; }
        }

        /// <summary>
        /// Internal setter behind the read-only FirstCharacterPosition, so only library code
        /// changes the position that the user sees.
        /// </summary>
        internal int InternalFirstCharacterPosition
        {
            get { return firstCharacterPosition; }
            set { firstCharacterPosition = value; }
        }

        public int SecondCharacterPosition
        {
            get { return secondCharacterPosition; }
        }

        internal int InternalSecondCharacterPosition
        {
            get { return secondCharacterPosition; }
            set { secondCharacterPosition = value; }
        }


        public LoginMode LoginMode
        {
            get { return loginMode; }
        }

        internal LoginMode InternalLoginMode
        {
            get { return loginMode; }
            set { loginMode = value; }
        }

        public int LoginStep
        {
            get { return loginStep; }
        }

        internal int InternalLoginStep
        {
            get { return loginStep; }
            set { loginStep = value; }
        }



        /// <summary>
        /// The user fills these two characters in to answer the positions given by
        /// FirstCharacterPosition and SecondCharacterPosition.
        /// </summary>
        public char FirstCharacterOfPassword
        {
            get { return firstCharacterOfPassword; }
            set { firstCharacterOfPassword = value; }
        }
        public char SecondCharacterOfPassword
        {
            get { return secondCharacterOfPassword; }
            set { secondCharacterOfPassword = value; }
        }


        public string TokenPassword
        {
            get { return tokenPassword; }
            set { tokenPassword = value; }
        }



        public string ServerErrorMessage
        {
            get { return serverErrorMessage; }
        }

        /// <summary>
        /// Library code writes the server's error text here, and callers read it through
        /// ServerErrorMessage.
        /// </summary>
        internal string InternalServerErrorMessage
        {
            get { return serverErrorMessage; }
            set { serverErrorMessage = value; }
        }


        public int NumberOfAdmittedRetry
        {
            get { return numberOfAdmittedRetry; }
        }

        internal int InternalNumberOfAdmittedRetry
        {
            get { return numberOfAdmittedRetry; }
            set { numberOfAdmittedRetry = value; }
        }
    }
}
