/*
 * Lets an implementer run a caller-supplied action on culture name strings.
 */
using System;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    internal interface IInitCulture
    {
        void InitCultures(Action<string> initAction);
    }
}
