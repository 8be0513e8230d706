namespace MimeTro.Core
{
	public enum UserType
	{
		Parent,
		Children,
		Pet
	}
}
