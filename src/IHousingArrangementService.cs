/*
 * Manages a child's housing weeks and recurring arrangements by child id, and the days inside a
 * week by week id. Create and update calls return the model, delete calls return a success flag,
 * and list calls return every week or recurring entry for one child.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
	public interface IHousingArrangementService {
		Task<List<ArrangementWeek>> GetWeeks (int childid);
		Task<ArrangementWeek> CreateWeek (int childid, ArrangementWeek model);
		Task<ArrangementWeek> UpdateWeek (int childid, ArrangementWeek model);
		Task<bool> DeleteWeek (int childid, int weekid);
		Task<ArrangementDay> CreateDay (int weekid, ArrangementDay model);
		Task<ArrangementDay> UpdateDay (int weekid, ArrangementDay model);
		Task<bool> DeleteDay (int weekid, int dayid);
		Task<List<HousingRecurring>> GetRecurring (int childid);
		Task<HousingRecurring> CreateRecurring (int childid, HousingRecurring model);
		Task<HousingRecurring> UpdateRecurring (int childid, HousingRecurring model);
		Task<bool> DeleteRecurring (int childid, int recurringid);
	}
}
