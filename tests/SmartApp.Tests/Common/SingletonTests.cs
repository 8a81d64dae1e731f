using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using CyveZo.App.Tracing;
using Xunit;

namespace SmartApp.Tests.Common
{
    public class SingletonTests
    {
        /// <summary>
        /// The registry is process-wide, so each test registers its own private interfaces and
        /// cannot meet another test's registrations.
        /// </summary>
        private interface IFirstManager { }
        private interface ISecondManager { }
        private interface IEarlyManager { }
        private interface IDependentManager { }
        private interface IMissingDependency { }

        /// <summary>
        /// Appends its name to the shared list when it creates, so a test sees which managers were
        /// built and in what order.
        /// </summary>
        private class Factory : IManagerFactory
        {
            public readonly List<string> Created;
            private readonly string _name;

            public Factory(string name, List<string> created, ManagerInitializationMode mode, params Type[] dependencies)
            {
                _name = name;
                Created = created;
                InitializationMode = mode;
                Dependencies = new List<Type>(dependencies);
            }

            public ManagerInitializationMode InitializationMode { get; }
            public List<Type> Dependencies { get; }

            public Task<object> CreateInstance()
            {
                Created.Add(_name);
                return Task.FromResult<object>(_name);
            }
        }

        [Fact]
        public async Task ManagersAreCreatedOnceInTheirModeAfterTheirDependencies()
        {
            var created = new List<string>();
            // Registered before its dependency: a Lazy registration must not need its dependencies
            // to exist yet.
            Singleton.Set<ISecondManager>(new Factory("second", created, ManagerInitializationMode.Lazy, typeof(IFirstManager)));
            Singleton.Set<IFirstManager>(new Factory("first", created, ManagerInitializationMode.Lazy));
            Singleton.Set<IEarlyManager>(new Factory("early", created, ManagerInitializationMode.Early));

            // Only the Early factory runs when it is set; the Lazy ones wait for a Get.
            Assert.Equal(new[] { "early" }, created);

            var second = await Singleton.Get(typeof(ISecondManager));

            Assert.Equal("second", second);
            Assert.Equal("second", await Singleton.Get(typeof(ISecondManager)));
            // "first" comes before "second" because second depends on it. "second" appears once
            // although it was fetched twice, so the cached instance is handed out.
            Assert.Equal(new[] { "early", "first", "second" }, created);
            Assert.Contains(typeof(IFirstManager), Singleton.ManagerTypesInstalled);
            Assert.Contains(typeof(ISecondManager), Singleton.ManagerTypesInstalled);
        }

        [Fact]
        public async Task AManagerWhoseDependencyIsMissingIsCreatedOnceTheDependencyIsInstalled()
        {
            var created = new List<string>();
            Singleton.Set<IDependentManager>(new Factory("dependent", created, ManagerInitializationMode.Lazy, typeof(IMissingDependency)));

            // With the dependency absent, Get throws before the dependent factory is called.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Singleton.Get(typeof(IDependentManager)));
            Assert.Empty(created);

            Singleton.Set<IMissingDependency>(new LazySingletonFactory(() => "dependency"));

            // The earlier failed Get does not block the registration; once the dependency is set,
            // the same Get succeeds.
            Assert.Equal("dependent", await Singleton.Get(typeof(IDependentManager)));
        }

        [Fact]
        public async Task TheNoopTracerIsHandedOutByTheRegistry()
        {
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));

            var tracer = await Singleton.Get<ITracer>();

            Assert.IsType<NoopTracer>(tracer);
            // Lazy factory runs once: both Gets return the same tracer.
            Assert.Same(tracer, await Singleton.Get<ITracer>());
            tracer.CreateAndStart("LiveAssistance.Connect");
        }
    }
}
