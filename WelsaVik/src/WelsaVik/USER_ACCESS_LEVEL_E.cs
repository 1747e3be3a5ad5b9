/*
 * Defines two user access levels with explicit values, 100 and 255.
 */
namespace WelsaVik
{
	public enum USER_ACCESS_LEVEL_E
	{
		COMMISSIONING = 100,
		DEVELOPER = 255
	}
}
