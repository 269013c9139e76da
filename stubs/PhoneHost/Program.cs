// The start, standing in for the phone launching the app: the host creates App, raises Launching and
// navigates to the first argument (a page URI, as a pinned tile gives it) or to /GamePage.xaml.
using WindowsPhone;

using var host = new PhoneHost(() => new C3dKaleidoscope.App(), args.Length > 0 ? args[0] : "/GamePage.xaml");
host.Run();
