/*
 * Runs a Task fire-and-forget from synchronous code and passes any exception to the given handler,
 * or to AsyncErrorHandler.HandleException when none is given.
 */
using System;
using System.Threading.Tasks;

namespace Evdevio.Helpers
{
    public static class TaskExtensions
    {
        public static async void Await(this Task task, Action<Exception> gestioneErrore = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                (gestioneErrore ?? AsyncErrorHandler.HandleException)(ex);
            }
        }
    }
}
