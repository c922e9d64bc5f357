// A plain stand-in for the BTCPay Server host: a store's page.
using BTCPayServer.Models.StoreViewModels;
using Microsoft.AspNetCore.Mvc;

namespace BTCPayServer.Host;

public class StoresController : Controller
{
    [HttpGet("stores/{storeId}")]
    public IActionResult Dashboard(string storeId) => View(new StoreDashboardViewModel { StoreId = storeId });
}
