/*
 * Has a single static method that takes an exception and returns without acting on it.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.Helpers
{
    public static class AsyncErrorHandler
    {
        public static void HandleException(Exception exception)
        {
        }
    }
}
