/*
 * Abstracts a parameter store with three string-keyed scopes (general, per-user keyed by Guid, and
 * debug); each scope is read as a string and written from any object.
 */
using System;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    internal interface IParamsFromStore
    {
        string GetParameter(string valueName);
        string GetUserParameter(Guid user, string valueName);
        string GetDebugParameter(string valueName);
        void SetParameter(string valueName, object value);
        void SetUserParameter(Guid user, string valueName, object value);
        void SetDebugParameter(string valueName, object value);
    }
}
