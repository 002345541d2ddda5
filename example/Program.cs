using System;
using ANamespace;

// Runs each job of AClass once on the card in the reader, writing the text given on the command line.
IHSCard tarjeta = new AClass();
Console.WriteLine(tarjeta.SName());
Console.WriteLine(tarjeta.identificarTarjeta());
Console.WriteLine(tarjeta.DarFormatoenTarjeta());
Console.WriteLine(tarjeta.escribirenTarjeta(string.Join(" ", args)));
Console.WriteLine(tarjeta.LeerEnTarjeta());
