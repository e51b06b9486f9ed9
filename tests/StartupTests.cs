/*
 * Tests the splash window's self-closing loop and the resolver for the embedded library. The
 * assembly attribute runs all tests one after another, so tests that share the current AppDomain
 * and LoopSimulatorUI's static fields never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using VelvoniaLicense;
using VelvoniaLoop;
using VelvoniaSplashScreen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartupTests
{
    [Fact]
    public void SplashScreenEndsItsMessageLoopByItself()
    {
        Stopwatch watch = Stopwatch.StartNew();
        Application.Run(new SplashScreen(ProductID.LoopSimulator));
        // The lower bound shows that the two-second timer closed the window, not something sooner.
        Assert.InRange(watch.ElapsedMilliseconds, 1500, 10000);
    }

    [Fact]
    public void PackedLibraryIsAnsweredByItsFullNameOnly()
    {
        // A unique name keeps the library from matching any assembly file the loader could probe.
        AssemblyName name = new AssemblyName("Packed" + Guid.NewGuid().ToString("N"));
        AssemblyBuilder library = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetTempPath());
        library.DefineDynamicModule(name.Name, name.Name + ".dll");
        library.Save(name.Name + ".dll");
        byte[] raw = File.ReadAllBytes(Path.GetTempPath() + name.Name + ".dll");
        MemoryStream packed = new MemoryStream();
        // leaveOpen keeps the packed stream readable after the deflater's dispose writes the final
        // block.
        using (DeflateStream deflater = new DeflateStream(packed, CompressionMode.Compress, true))
        {
            deflater.Write(raw, 0, raw.Length);
        }
        byte[] data = packed.ToArray();
        for (int index = 0; index < data.Length; index++)
        {
            // Byte 0 is XORed with 250, and byte 6 with 0, because 256 & 255 is 0. The same 250 is
            // passed as LibraryOffset.
            data[index] ^= (byte)((index + 250) & 255);
        }
        AssemblyBuilder holder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name.Name + "Holder"), AssemblyBuilderAccess.Run);
        TypeBuilder type = holder.DefineDynamicModule("Holder").DefineType("Holder");
        // The bytes become static field data of the holder type. Its handle and length are then
        // handed to the window's static fields.
        type.DefineInitializedData("Library", data, FieldAttributes.Static);
        LoopSimulatorUI.LibraryField = type.CreateType().GetField("Library", BindingFlags.Static | BindingFlags.NonPublic).FieldHandle;
        LoopSimulatorUI.LibraryLength = data.Length;
        LoopSimulatorUI.LibraryGuid = Guid.NewGuid().ToString();
        LoopSimulatorUI.LibraryOffset = 250;
        LoopSimulatorUI.RegisterResolver();

        Assert.Equal(library.FullName, Assembly.Load(library.FullName).FullName);
        // A name other than the library's full name is not answered, so the load throws.
        Assert.Throws<FileNotFoundException>(() => Assembly.Load(name.Name + "Other"));
    }
}
