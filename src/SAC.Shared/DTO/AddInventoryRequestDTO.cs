using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class AddInventoryRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public List<InventoryData> InventoryListToAdd { get; set; }
	}
}
