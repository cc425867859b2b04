/*
 * Pairs a failing token with its wait action, so FailureRunSpace can queue the request and start
 * the failure later with both values intact.
 */
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections
{
    class FailTokenRequest
    {
        public readonly Definitions.TokenRunSpace2 Token;

        public readonly Dorvetec.DorvetecEnums.FailTokenWaitAction WaitAction;

        public FailTokenRequest(Definitions.TokenRunSpace2 token, Dorvetec.DorvetecEnums.FailTokenWaitAction action)
        {
            Token = token;
            WaitAction = action;
        }
    }
}
