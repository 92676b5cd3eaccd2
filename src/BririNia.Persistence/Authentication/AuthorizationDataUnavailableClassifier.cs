/*
 * Decides whether a provider exception comes from a passing connectivity problem, and wraps such
 * failures in the application's unavailable-data exception. Callers use IsTransient as a catch
 * filter and ToUnavailableException to build what they throw, with the operation text completing
 * the message.
 */
using System.IO;
using System.Net.Sockets;
using BririNia.Application.Authentication;
using Microsoft.Data.SqlClient;

namespace BririNia.Persistence.Authentication
{
    internal static class AuthorizationDataUnavailableClassifier
    {
        public static AuthorizationDataUnavailableException ToUnavailableException(
            string operation,
            Exception exception)
        {
            // The operation text follows "while", so it should read as a phrase such as "loading
            // local role authorization records". The original exception is kept as the inner
            // exception.
            return new AuthorizationDataUnavailableException(
                $"Authorization data is temporarily unavailable while {operation}.",
                exception);
        }

        public static bool IsTransient(Exception exception)
        {
            // I/O and socket failures count as transient whatever their message or nested cause.
            if (exception is IOException or SocketException)
            {
                return true;
            }

            if (exception is SqlException sqlException)
            {
                // The message match ignores case and is checked before any error number.
                if (sqlException.Message.Contains(
                        "transport-level error",
                        StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // One error in the collection with a listed number marks the whole exception
                // transient. Other numbers fall through to the inner-exception check.
                foreach (SqlError error in sqlException.Errors)
                {
                    switch (error.Number)
                    {
                        case 233:
                        case 64:
                        case 54:
                        case 10053:
                        case 10054:
                        case 10060:
                        case 40197:
                        case 40501:
                        case 40613:
                            return true;
                    }
                }
            }

            // Otherwise the check recurses down the inner-exception chain, so a transient cause
            // wrapped in other exceptions still matches. A chain with no match ends false.
            return exception.InnerException is not null && IsTransient(exception.InnerException);
        }
    }
}
