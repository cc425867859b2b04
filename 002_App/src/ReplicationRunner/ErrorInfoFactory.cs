/*
 * Provides an extension that returns an exception's Message text unchanged.
 */
namespace ReplicationRunner;

using System;

internal static class ErrorInfoFactory {
  internal static string GetMessage(this Exception exception) {
    return exception.Message;
  }
}
