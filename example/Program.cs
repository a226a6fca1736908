// The start: the phone's part. Starts the app on the phone console and opens its first page.
using System;
using PhoneStubs;
using SubdivisionMetronome;

PhoneConsole.Run(() => new App(), "/MainPage.xaml", Console.In, Console.Out);
