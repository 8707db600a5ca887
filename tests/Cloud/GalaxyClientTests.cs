/*
 * Runs GalaxyClient against the fixture server. The constructor registers an online IConnectivity
 * in the SimpleIoc container, points GalaxyEnvironment at the server and gives the client an
 * account service that reports the fixture organization. The tests cover sign-in, the organization
 * list, refusal without a token, and limits and test setups that are pushed, fetched since a time
 * and archived.
 */
using System;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Gemini.Client;
using Gemini.Models.SerializationModels;
using Gemini.Services;
using Gemini.Sync;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;
using Plugin.Connectivity.Abstractions;
using Xunit;

namespace Gemini.Tests.Cloud
{
    public class GalaxyClientTests : IClassFixture<MitetoFixture>
    {
        private readonly GalaxyClient _client;

        public GalaxyClientTests(MitetoFixture miteto)
        {
            // As the app sets it up: the endpoint from its setting, IConnectivity from the container.
            if (!SimpleIoc.Default.IsRegistered<IConnectivity>())
                SimpleIoc.Default.Register<IConnectivity>(Fake.Online);
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            GalaxyEnvironment.GalaxyEndpoint = miteto.Server.BaseUrl;
            _client = new GalaxyClient(Fake.Of<ILogger>())
            {
                AccountService = Fake.Of<IAccountService>(m => m.Name == "get_CurrentOrganizationId" ? MitetoFixture.OrgId : null)
            };
        }

        private Exception SignIn(string password)
        {
            Exception error = null;
            // The callback stores the exception and error is read as soon as Authenticate returns,
            // so only a callback made before that counts. A null result means sign-in succeeded.
            _client.Authenticate(MitetoFixture.Email, password, (token, ex) => error = ex);
            return error;
        }

        [Fact]
        public void SignsInAndListsOrganizations()
        {
            Assert.Null(SignIn(MitetoFixture.Password));
            Assert.Equal(new[] { "org-acme", "org-north" }, _client.GetOrganizations().Select(o => o.id));
        }

        [Fact]
        public void WrongPasswordFailsSignIn()
        {
            Assert.NotNull(SignIn("not-the-password"));
        }

        [Fact]
        public void CallsWithoutTokenAreRefused()
        {
            SignIn(MitetoFixture.Password);
            // Clearing the token makes the next call go out unauthenticated, and the refusal
            // surfaces as an AggregateException.
            _client.ClearToken();
            Assert.Throws<AggregateException>(() => _client.GetOrganizations());
        }

        [Fact]
        public void PushedLimitAndTestSetupComeBackSinceTimeAndArchive()
        {
            SignIn(MitetoFixture.Password);
            var before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var limit = new JsonLimit { id = Guid.NewGuid().ToString(), name = "TIA-568" };
            // The threshold is stored as the text "0.5" and is compared as text after the round
            // trip.
            limit.lossThresholds["1310"] = "0.5";
            var setup = new JsonTestSetup { uuid = Guid.NewGuid().ToString(), name = "Loss both ends", limitId = limit.id };

            _client.PutLimit(limit);
            _client.PutTestSetup(setup);

            Assert.Equal("0.5", _client.GetLimits(before).Single(l => l.id == limit.id).lossThresholds["1310"]);
            Assert.Equal(limit.id, _client.GetTestSetups(before).Single(t => t.uuid == setup.uuid).limitId);
            // The pause makes "after" later than the moment both items were pushed, so asking for
            // test setups changed since then returns none.
            Thread.Sleep(5);
            var after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Assert.Empty(_client.GetTestSetups(after));

            _client.ArchiveLimit(limit.id);
            // Archiving counts as a change, so the limit is listed again since "after", now with
            // archived set.
            Assert.True(_client.GetLimits(after).Single(l => l.id == limit.id).archived);
        }
    }
}
