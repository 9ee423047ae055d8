// Stand-in: command-line host of the printer stand-in (PrinterStandIn). Not a real device.
// Usage: dotnet run --project stubs/Printer [-- path/to/printers.json]   (as root: ports 161, 80)
using Stubs.Printer;

string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "printers.json");
using var standIn = PrinterStandIn.Start(dataFile);
foreach (var printer in standIn.Printers)
{
    Console.WriteLine($"{printer.Address}  {printer.SerialNumber}  {printer.ModelName}  SNMP :161, icon http://{printer.Address}{printer.IconPath}");
}
Console.WriteLine("Printers running; Ctrl+C to stop.");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stop.Set();
};
stop.Wait();
