/*
 * Contract for showing a prompt that asks the user to rate the app.
 */
namespace Evdevio.DependencyService
{
    public interface IRatingService
    {
        void ShowRatingPrompt();
    }
}
