namespace MimeTro.Core
{
	/// <summary>
	/// Plain record. The fields keep their snake_case names, and values such as birth_date stay as
	/// unparsed text.
	/// </summary>
	public class User
	{
		public int id { get; set; }
		public string type { get; set; }
		public string first_name { get; set; }
		public string last_name { get; set; }
		public string username { get; set; }
		public string password { get; set; }
		public string email { get; set; }
		public string phone { get; set; }
		public string mobile { get; set; }
		public string address { get; set; }
		public string birth_date { get; set; }
		public string role { get; set; }
		public string status { get; set; }
		public string color { get; set; }
		public string token { get; set; }
		public Picture[] picture { get; set; }
		public UserProfile profile { get; set; }
		public FavouriteThing[] favorites { get; set; }
		public Wish[] wishes { get; set; }
	}

}
