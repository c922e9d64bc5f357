// A plain stand-in for an LNURL service: starts the web app of LnurlServer on the --urls address.
namespace LnurlService;

public static class Program
{
    public static void Main(string[] args) => LnurlServer.Create(args).Run();
}
