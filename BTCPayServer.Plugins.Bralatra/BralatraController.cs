/*
 * Serves a store's plugin pages: a settings form, node and LSP info, payments, on-chain swap in
 * and out, and the events the node has pushed. Every page but the form goes through WithClient,
 * which takes the store's connected client from BralatraService or redirects to the form. Saving
 * the form connects before it stores anything, so settings the SDK refuses come back as a form
 * error.
 */
using System.ComponentModel.DataAnnotations;
using Bralatra.Sdk;
using Microsoft.AspNetCore.Mvc;

namespace BTCPayServer.Plugins.Bralatra;

[Route("stores/{storeId}/plugins/bralatra")]
public class BralatraController(BralatraService service) : Controller
{
    /// <summary>
    /// Any store without a connected client lands on the form, even when a settings file for it
    /// exists.
    /// </summary>
    [HttpGet("")]
    public IActionResult Index(string storeId) =>
        RedirectToAction(service.GetClient(storeId) is null ? nameof(Configure) : nameof(Info), new { storeId });

    [HttpGet("configure")]
    public IActionResult Configure(string storeId)
    {
        var settings = service.GetSettings(storeId);
        // The fields are filled from the settings file whenever one exists, whether or not a
        // client is connected; with no file all three stay null.
        return View(new ConfigureViewModel { ApiKey = settings?.ApiKey, Mnemonic = settings?.Mnemonic, InviteCode = settings?.InviteCode });
    }

    [HttpPost("configure")]
    public IActionResult Configure(string storeId, ConfigureViewModel vm)
    {
        if (!ModelState.IsValid)
            return View(vm);
        try
        {
            // A valid ModelState means the Required attributes accepted both values, which rules
            // out null and empty strings; InviteCode may still be null.
            service.SetSettings(storeId, new BralatraSettings(vm.ApiKey!, vm.Mnemonic!, vm.InviteCode));
        }
        catch (SdkException e)
        {
            // The empty key attaches the SDK's message to the whole model rather than to one
            // field.
            ModelState.AddModelError("", e.Message);
            return View(vm);
        }
        return RedirectToAction(nameof(Info), new { storeId });
    }

    [HttpGet("info")]
    public IActionResult Info(string storeId) =>
        WithClient(storeId, c => View(new InfoViewModel(c.Sdk.NodeInfo(), c.Sdk.LspInfo())));

    [HttpGet("payments")]
    public IActionResult Payments(string storeId) =>
        WithClient(storeId, c => View(c.Sdk.ListPayments(new ListPaymentsRequest()).OrderByDescending(p => p.paymentTime).ToList()));

    [HttpGet("swapin")]
    public IActionResult SwapIn(string storeId) =>
        WithClient(storeId, c => View(c.Sdk.ReceiveOnchain(new ReceiveOnchainRequest())));

    [HttpGet("swapout")]
    public IActionResult SwapOut(string storeId) => WithClient(storeId, _ => View(new SwapOutViewModel()));

    [HttpPost("swapout")]
    public IActionResult SwapOut(string storeId, SwapOutViewModel vm) => WithClient(storeId, c =>
    {
        try
        {
            // A missing address goes out as an empty string for the SDK to judge; on failure
            // Result stays null and the same form is shown with the error.
            vm.Result = c.Sdk.PayOnchain(new PayOnchainRequest(vm.Address ?? "", vm.AmountSat, vm.FeeratePreset));
        }
        catch (SdkException e)
        {
            ModelState.AddModelError("", e.Message);
        }
        return View(vm);
    });

    [HttpGet("logs")]
    public IActionResult Logs(string storeId) =>
        WithClient(storeId, c => View(c.Events.Reverse().ToList()));

    /// <summary>
    /// The one gate for the client pages: the page delegate runs only with a non-null client.
    /// </summary>
    IActionResult WithClient(string storeId, Func<BralatraLightningClient, IActionResult> page) =>
        service.GetClient(storeId) is { } client ? page(client) : RedirectToAction(nameof(Configure), new { storeId });
}

public class ConfigureViewModel
{
    [Required(ErrorMessage = "The API key is required.")]
    public string? ApiKey { get; set; }
    [Required(ErrorMessage = "The mnemonic is required.")]
    public string? Mnemonic { get; set; }
    public string? InviteCode { get; set; }
}

public record InfoViewModel(NodeState Node, LspInformation Lsp);

public class SwapOutViewModel
{
    public string? Address { get; set; }
    public ulong AmountSat { get; set; }
    public FeeratePreset FeeratePreset { get; set; }
    public PayOnchainResponse? Result { get; set; }
}
