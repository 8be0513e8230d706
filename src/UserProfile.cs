/*
 * Holds a person's profile as free-text fields for school, clothing sizes, medical details and
 * other notes; every value, including height and sizes, is a string, so no units or formats are
 * enforced.
 */
namespace MimeTro.Core
{
	public class UserProfile
	{
		public string school_head_teacher { get; set; }
		public string school_year { get; set; }
		public string school_class_teacher { get; set; }
		public string school_address { get; set; }
		public string school_phone { get; set; }
		public string school_email { get; set; }
		public string height { get; set; }
		public string shoe_size { get; set; }
		public string shirt_size { get; set; }
		public string pants_size { get; set; }
		public string medical_info_doctor_name { get; set; }
		public string medical_info_surgery { get; set; }
		public string medical_info_allergies { get; set; }
		public string medical_info_medication { get; set; }
		public string other_info { get; set; }
		public string favorites { get; set; }
		public string what_we_love { get; set; }
	}

}
