using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using iqToolCore.Tests.Gadget;
using Xunit;
using Xunit.Abstractions;

namespace iqToolCore.Tests.Master
{
    [Collection("Gadget")]
    public class TmpDiag
    {
        private readonly ITestOutputHelper _out;
        public TmpDiag(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Diag()
        {
            for (int round = 0; round < 40; round++)
            {
                using StandIn standIn = new StandIn();
                IMasterIOL master = standIn.Connect().MasterIOL;
                Stopwatch sw = Stopwatch.StartNew();
                ConcurrentQueue<string> log = new ConcurrentQueue<string>();
                master.PDInChanged += () => log.Enqueue($"{sw.ElapsedMilliseconds} pdin {master.PDIn.Count}");
                master.SetPDOutErrRsp += (c, m) => log.Enqueue($"{sw.ElapsedMilliseconds} err {m}");
                Assert.True(SpinWait.SpinUntil(() => log.Count >= 3, 3000));
                using ManualResetEventSlim taken = new ManualResetEventSlim();
                master.PDOutChanged += taken.Set;
                log.Enqueue($"{sw.ElapsedMilliseconds} set");
                master.PDOut = new List<byte> { 0x12, 0x34 };
                log.Enqueue($"{sw.ElapsedMilliseconds} set done");
                if (!taken.Wait(3000))
                {
                    System.IO.File.AppendAllText("/tmp/diagfail.txt", "round " + round + "\n" + string.Join("\n", log) + "\n");
                    Assert.Fail("round " + round);
                }
            }
        }
    }
}
