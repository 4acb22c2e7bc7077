/*
 * Starts the game and waits until the splash scene shows the login screen's sign-in prompt.
 */
using Xunit;

public class BuildTests
{
	[Fact]
	public void SplashShowsTheLoginScreen()
	{
		Play play = new Play();
		play.Until(() => play.Shows("Sign In") && play.Shows("Please Login or Create a New Account"));
	}
}
