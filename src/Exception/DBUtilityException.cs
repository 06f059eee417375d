/*
 * Carries a DBUtilityErrorType alongside the message and inner exception, and SubprocessWrapper
 * returns that type as the run's result. Constructors without an explicit type use GeneralError.
 * The type is stored under "_errorType" during serialization and read back when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace DBUtility.Exception
{
    [Serializable]
    public class DBUtilityException : System.Exception
    {
        public DBUtilityException()
        {
            ErrorType = DBUtilityErrorType.GeneralError;
        }

        public DBUtilityException(string pMessage) : base(pMessage)
        {
            ErrorType = DBUtilityErrorType.GeneralError;
        }

        public DBUtilityException(string pMessage, System.Exception pException) : base(pMessage, pException)
        {
            ErrorType = DBUtilityErrorType.GeneralError;
        }

        public DBUtilityException(DBUtilityErrorType pErrorType, string pMessage) : base(pMessage)
        {
            ErrorType = pErrorType;
        }

        public DBUtilityException(DBUtilityErrorType pErrorType, string pMessage, System.Exception pException) : base(pMessage, pException)
        {
            ErrorType = pErrorType;
        }

        protected DBUtilityException(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext)
        {
            ErrorType = DBUtilityErrorType.GeneralError;
            // A null info leaves the type at GeneralError instead of failing.
            if (pInfo != null)
            {
                ErrorType = (DBUtilityErrorType) pInfo.GetValue("_errorType", typeof (DBUtilityErrorType));
            }
        }

        public DBUtilityErrorType ErrorType
        {
            get; private set;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "JQ - Prefer in-house StyleCop rules over Microsoft's.")]
        public override void GetObjectData(SerializationInfo pInfo, StreamingContext pContext)
        {
            base.GetObjectData(pInfo, pContext);

            // Stored with its enum type so the deserializing constructor reads it back under the
            // same key and type.
            pInfo.AddValue("_errorType", ErrorType, ErrorType.GetType());
        }
    }
}
