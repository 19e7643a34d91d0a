/*
 * Loads strings by numeric id from a resource DLL copied into the test output's Data folder,
 * checking found ids, a missing id that yields null and an id that throws.
 */
using System;
using System.IO;
using XapDeploymentTool.Utilities;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class ResourceStringLoaderTests
    {
        [Fact]
        public void LoadsStringsFromTheTableBlockOfTheirId()
        {
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "strings.dll");
            using (var loader = new ResourceStringLoader(dll))
            {
                Assert.Equal("First string", loader.Load(1));
                Assert.Equal("Seventeen", loader.Load(17));
                Assert.Equal("Hundred", loader.Load(100));
                // Id 3 gives null rather than an exception, unlike 500 below.
                Assert.Null(loader.Load(3));
                Assert.Throws<InvalidDataException>(() => loader.Load(500));
            }
        }
    }
}
