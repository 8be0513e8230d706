/*
 * Plain data for one mob row. When IsActive is set, selecting the row skips switching mobs.
 */
using System.Collections.Generic;

namespace MimeTro.Core
{
    public class MobsterItemModel
    {
        public int MobsterID { get; set; }

        public string Name { get; set; }

        public string Joined { get; set; }

        public List<UserModel> Members { get; set; }

        public bool IsActive { get; set; }

    }
}
