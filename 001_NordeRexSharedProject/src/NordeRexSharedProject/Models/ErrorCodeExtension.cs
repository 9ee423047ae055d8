/*
 * Extension methods that let an ErrorCode fetch its message and title from the ErrorService
 * singleton.
 */
namespace NordeRexSharedProject.Models
{
	public static class ErrorCodeExtension
	{
		// エラーメッセージ
		public static string GetMessage(this ErrorCode code)
		{
			return ErrorService.Instance.GetMessage(code);
		}

		public static string GetTitle(this ErrorCode code)
		{
			return ErrorService.Instance.GetTitle(code);
		}
	}
}
