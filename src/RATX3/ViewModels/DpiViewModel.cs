namespace RATX3.ViewModels
{
	/// <summary>
	/// The mouse response settings that MultiplicationView is given.
	/// </summary>
	public class DpiViewModel
	{
	}
}
