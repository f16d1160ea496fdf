// Stand-in for the phone (written in its own issue).
System.Console.WriteLine("DorraBex phone stand-in");
