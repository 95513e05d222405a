/*
 * Four named outcomes; Ok comes first, so the enum's default value 0 is Ok.
 */
namespace Albetro.NodeEngine
{
	public enum PasswordErrorType
	{
		Ok,
		TooShort,
		ContainsUserName,
		NotRequiredCategories
	}
}
