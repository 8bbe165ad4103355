/*
 * Checks ComInvoke's late-bound get, put and call on a plain CLR object, with arguments passed as
 * object arrays. Also checks how Utils reads object names from a metadata XML file. In both,
 * errors must reach the caller as the underlying exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using B1.Data.ComInvokes;
using Xunit;

namespace Tests.Designer
{
    public class ComInvokeTests
    {
        /// <summary>
        /// Offers a property, a field and two methods, so each access path of ComInvoke is
        /// exercised.
        /// </summary>
        public class DataObject
        {
            public string CardCode { get; set; }
            public int Count;
            public string Describe(string prefix) { return prefix + CardCode; }
            public long Big() { return long.MaxValue; }
        }

        [Fact]
        public void GetsSetsAndCallsLateBound()
        {
            var obj = new DataObject();
            ComInvoke.Put(obj, "CardCode", new object[] { "C100" });
            ComInvoke.Put(obj, "Count", new object[] { 3 });
            Assert.Equal("C100", ComInvoke.Get(obj, "CardCode"));
            Assert.Equal(3, ComInvoke.Get(obj, "Count"));
            Assert.Equal("x-C100", ComInvoke.Call(obj, "Describe", new object[] { "x-" }));
            // A long at its maximum comes back unchanged through the object return.
            Assert.Equal(long.MaxValue, ComInvoke.Call(obj, "Big", new object[0]));
            // A null target yields null instead of an exception.
            Assert.Null(ComInvoke.Get(null, "CardCode"));
        }

        [Fact]
        public void LateBoundErrorsReachTheCaller()
        {
            var obj = new DataObject();
            Assert.Throws<MissingMethodException>(() => ComInvoke.Get(obj, "NoSuchMember"));
        }

        [Fact]
        public void ListsObjectNamesFromAMetadataFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Metadata><Type><ObjectMetadata><Documents/><BusinessPartners/></ObjectMetadata></Type>" +
                                    "<Type><ObjectMetadata><Items/></ObjectMetadata></Type></Metadata>");
            try
            {
                // The children of every ObjectMetadata element, in document order across Type
                // elements.
                Assert.Equal(new[] { "Documents", "BusinessPartners", "Items" }, Utils.GetAllInterfaceInSAPbobsCOM(path).ToArray());
                File.WriteAllText(path, "<Metadata><Type/></Metadata>");
                // ToArray runs any deferred enumeration inside the lambda, so Assert.Throws can
                // catch the throw; a Type without ObjectMetadata gives NullReferenceException.
                Assert.Throws<NullReferenceException>(() => Utils.GetAllInterfaceInSAPbobsCOM(path).ToArray());
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Throws<ArgumentNullException>(() => Utils.GetAllInterfaceInSAPbobsCOM("").ToArray());
        }
    }
}
