using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Tests
{
    public class CommonLibScratchTests
    {
        readonly ITestOutputHelper o; public CommonLibScratchTests(ITestOutputHelper o){this.o=o;}
        static string Path(Transform t)=> t.parent==null? t.name : Path(t.parent)+"/"+t.name;
        [Fact]
        public void Dump()
        {
            var host = Game.Start();
            string[] names = System.IO.File.ReadAllLines("/tmp/h9/types.txt");
            var all = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var n in names)
            {
                var m = all.Where(c => c.GetType().Name == n).ToList();
                o.WriteLine(n + " " + m.Count + " " + string.Join(" | ", m.Take(4).Select(c => Path(c.transform) + (c.gameObject.activeInHierarchy?"":"(off)"))));
            }
        }
    }
}
