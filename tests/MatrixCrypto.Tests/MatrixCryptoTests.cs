/*
 * Exercises the MatrixCrypto command-line tool end to end: each test builds small SQLite files
 * through SQLitePCL, runs a verb such as encrypt, decrypt, verify, shape or mirror through Run,
 * and checks the exit code, the printed JSON text and the files left on disk. Keys go on standard
 * input with a trailing newline, not as arguments. Each test gets one temporary folder, which
 * Dispose deletes with all its contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using SQLitePCL;
using Xunit;

// Runs the built MatrixCrypto as a process, the key on its standard input, on databases made in a temporary folder.
public sealed class MatrixCryptoTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test has its own folder and fixed names like
    /// plain.db never collide.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("matrixcrypto-").FullName;

    public void Dispose() { Directory.Delete(dir, true); }

    private string PathOf(string name) { return Path.Combine(dir, name); }

    /// <summary>
    /// Starts the tool under dotnet, writes stdin and closes it so the tool's read of the key meets
    /// end of input, drains standard output and then standard error, waits, and returns the exit
    /// code with the trimmed output.
    /// </summary>
    private static (int Code, string Out) Run(string stdin, params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MatrixCrypto.dll"));
        foreach (string a in args) psi.ArgumentList.Add(a);
        using (Process p = Process.Start(psi))
        {
            p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output.Trim());
        }
    }

    /// <summary>
    /// Opens or creates the file, runs the whole batch, and closes the handle in finally so the
    /// file is released even when an assertion fails.
    /// </summary>
    private static void Exec(string file, string sql)
    {
        Batteries_V2.Init();
        sqlite3 db;
        Assert.Equal(0, raw.sqlite3_open(file, out db));
        try { Assert.Equal(0, raw.sqlite3_exec(db, sql)); }
        finally { raw.sqlite3_close(db); }
    }

    private string PlainDb(string name, int bills)
    {
        string file = PathOf(name);
        string sql = "CREATE TABLE Bills(Id INTEGER PRIMARY KEY, Total REAL); CREATE TABLE Products(Id INTEGER PRIMARY KEY, Name TEXT);"
            + " CREATE TABLE Customers(Id INTEGER PRIMARY KEY); CREATE TABLE DaftarToDays(Id INTEGER PRIMARY KEY);";
        // For bills = 3 this appends three inserts with Total 1, 2 and 3; shape later reports that
        // row count as bills.
        for (int i = 1; i <= bills; i++) sql += " INSERT INTO Bills(Total) VALUES (" + i + ");";
        Exec(file, sql);
        return file;
    }

    private string Encrypted(string name, int bills, string key)
    {
        string enc = PathOf(name);
        // The plain source gets the target name plus .src, so the folder holds both files.
        Assert.Equal(0, Run(key + "\n", "encrypt", PlainDb(name + ".src", bills), enc).Code);
        return enc;
    }

    [Fact]
    public void IsEncrypted_AnswersOneForPlainAndZeroForEncrypted()
    {
        // Answers by exit code alone: 1 for plain, 0 for encrypted, with no key needed.
        Assert.Equal(1, Run("", "isencrypted", PlainDb("plain.db", 1)).Code);
        Assert.Equal(0, Run("", "isencrypted", Encrypted("db.enc", 1, "k1")).Code);
    }

    [Fact]
    public void EncryptThenDecrypt_KeepsTheRows_AndDecryptRefusesAnExistingDestination()
    {
        string enc = Encrypted("db.enc", 3, "secret");
        string back = PathOf("back.db");
        Assert.Equal(0, Run("secret\n", "decrypt", enc, back).Code);
        Assert.Contains("\"bills\":3", Run("", "shape", back, "--plain").Out);

        long before = new FileInfo(back).Length;
        // A second decrypt onto the existing back.db ends with 2 and leaves its length unchanged.
        Assert.Equal(2, Run("secret\n", "decrypt", enc, back).Code);
        Assert.Equal(before, new FileInfo(back).Length);
    }

    [Fact]
    public void Verify_PassesTheRightKeyAndFailsAWrongOne()
    {
        string enc = Encrypted("db.enc", 2, "right");
        Assert.Equal(0, Run("right\n", "verify", enc).Code);
        Assert.Equal(2, Run("wrong\n", "verify", enc).Code);
    }

    [Fact]
    public void Shape_CountsPlainAndEncryptedFiles_AndAWrongKeyIsUnreadable()
    {
        string plain = PlainDb("plain.db", 4);
        Exec(plain, "INSERT INTO Products(Name) VALUES ('a'); INSERT INTO Customers DEFAULT VALUES;");
        var r = Run("", "shape", plain, "--plain");
        Assert.Equal(0, r.Code);
        Assert.Contains("\"readable\":true,\"integrity\":true", r.Out);
        Assert.Contains("\"bills\":4,\"products\":1,\"customers\":1,\"daftar\":0", r.Out);

        string enc = Encrypted("db.enc", 5, "k");
        string encShape = Run("k\n", "shape", enc).Out;
        Assert.Contains("\"readable\":true,\"integrity\":true", encShape);
        Assert.Contains("\"bills\":5", encShape);
        Assert.Contains("\"readable\":false", Run("other\n", "shape", enc).Out);
    }

    [Fact]
    public void Mirror_PromotesRefusesAnEmptySnapshotAndKeepsABackup()
    {
        string enc = PathOf("shop.enc");
        Assert.Equal(0, Run("k\n", "mirror", PlainDb("snap1.db", 3), enc).Code);
        Assert.True(File.Exists(enc));
        Assert.True(File.Exists(enc + ".best.json"));
        Assert.Contains("\"bills\":3", File.ReadAllText(enc + ".best.json"));

        byte[] published = File.ReadAllBytes(enc);
        // An empty snapshot is refused with 3: the published bytes stay identical and no .bak
        // appears.
        Assert.Equal(3, Run("k\n", "mirror", PlainDb("empty.db", 0), enc).Code);
        Assert.Equal(published, File.ReadAllBytes(enc));
        Assert.False(File.Exists(enc + ".bak"));

        // A good snapshot over a published file keeps the earlier one as .bak.
        Assert.Equal(0, Run("k\n", "mirror", PlainDb("snap2.db", 4), enc).Code);
        Assert.True(File.Exists(enc + ".bak"));
        Assert.Contains("\"bills\":4", Run("k\n", "shape", enc).Out);
    }

    [Fact]
    public void Watch_IsRetiredAndTouchesNothing()
    {
        string plain = PlainDb("plain.db", 1);
        byte[] before = File.ReadAllBytes(plain);
        Assert.Equal(0, Run("k\n", "watch", plain, PathOf("out.enc")).Code);
        Assert.Equal(before, File.ReadAllBytes(plain));
        // Only plain.db remains, so watch wrote no output file.
        Assert.Single(Directory.GetFiles(dir));
    }

    [Fact]
    public void EmptyKeyAndMissingArgument_EndWithTwo()
    {
        string plain = PlainDb("plain.db", 1);
        // An empty key line ends with 2 and creates no output file; a missing destination argument
        // also ends with 2.
        Assert.Equal(2, Run("\n", "encrypt", plain, PathOf("out.enc")).Code);
        Assert.False(File.Exists(PathOf("out.enc")));
        Assert.Equal(2, Run("k\n", "encrypt", plain).Code);
    }
}
