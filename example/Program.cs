namespace Example { class Program { static void Main() { } } }
