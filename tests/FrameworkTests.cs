/*
 * Tests the typed links between a DataProvider, which wraps a getter, and a DataConsumer, which
 * wraps a setter. Values move when the provider pushes on Update or the consumer pulls on
 * Synchronize, and a consumer holds at most one provider. The source and written fields are the
 * getter's input and the setter's record; xUnit builds a new class instance per test, so written
 * starts empty each time. The last two tests drive FireEffect's named static and dynamic provider
 * slots and its Active flag.
 */
using System.Collections.Generic;
using Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TestShader;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        int source;
        readonly List<int> written = new List<int>();

        /// <summary>
        /// The getter reads source when a value is taken, not when the provider is made.
        /// </summary>
        DataProvider<int> Provider() { return new DataProvider<int>(() => source); }
        DataConsumer<int> Consumer() { return new DataConsumer<int>(value => written.Add(value)); }

        [Fact]
        public void ProviderPushesOnUpdateAndConsumerPullsOnSynchronize()
        {
            DataProvider<int> provider = Provider();
            DataConsumer<int> consumer = Consumer();
            consumer.Connect(provider);

            source = 1;
            provider.Update();
            source = 2;
            consumer.Synchronize();

            // Update pushed 1, then Synchronize pulled the value set after it, 2.
            Assert.Equal(new[] { 1, 2 }, written);
            Assert.True(provider.Connected && consumer.Connected);
        }

        [Fact]
        public void ConsumerHoldsOneProviderAndReconnectingDropsTheOld()
        {
            DataProvider<int> first = Provider(), second = Provider();
            DataConsumer<int> consumer = Consumer();
            first.Connect(consumer);
            // Connecting second to the same consumer detaches first, so first's Update writes
            // nothing and first reports no link.
            second.Connect(consumer);

            first.Update();
            Assert.Empty(written);
            Assert.False(first.Connected);
            source = 5;
            second.Update();
            Assert.Equal(new[] { 5 }, written);
        }

        [Fact]
        public void DisconnectAndDisposeUnlink()
        {
            DataProvider<int> provider = Provider();
            DataConsumer<int> consumer = Consumer();
            provider.Connect(consumer);
            // Disconnect clears the link on both sides, and Dispose on the provider does the same
            // below.
            provider.Disconnect();
            Assert.False(consumer.Connected);
            Assert.False(provider.Connected);

            provider.Connect(consumer);
            provider.Dispose();
            Assert.False(consumer.Connected);

            DataProvider<int> other = Provider();
            other.Connect(consumer);
            // Once the consumer is disposed, Update reaches no setter and drops the provider's
            // link; no value is written anywhere in this test.
            consumer.Dispose();
            other.Update();
            Assert.False(other.Connected);
            Assert.Empty(written);
        }

        [Fact]
        public void ShaderIsActiveOnlyWhenEveryConsumerIsConnected()
        {
            FireEffect effect = new FireEffect();
            effect.Add_Static_Provider("model", new DataProvider<Model>(() => null));
            foreach (string name in new[] { "fire_base_Tex", "fire_distortion_Tex", "fire_opacity_Tex" })
                effect.Add_Static_Provider(name, new DataProvider<Texture>(() => null));
            effect.Add_Dynamic_Provider("time", new DataProvider<float>(() => 0));
            effect.Add_Dynamic_Provider("worldViewProj", new DataProvider<Matrix>(() => Matrix.Identity));
            DataProvider<string> technique = new DataProvider<string>(() => "t");
            effect.Add_Dynamic_Provider("Effect_Technique", technique);
            // Active stays false until Connect links the providers, and falls back as soon as one
            // of them, here the technique's, disconnects.
            Assert.False(effect.Active);
            effect.Connect();
            Assert.True(effect.Active);

            technique.Disconnect();
            Assert.False(effect.Active);
        }

        [Fact]
        public void StaticAndDynamicGroupsNeverCrossAndDuplicateNamesKeepTheFirst()
        {
            FireEffect effect = new FireEffect();
            DataProvider<float> staticTime = new DataProvider<float>(() => 1);
            DataProvider<Model> first = new DataProvider<Model>(() => null), second = new DataProvider<Model>(() => null);

            // Only the second static provider under a taken name returns false; a static time and
            // a dynamic model, even null, are accepted, yet Connect links only first, so providers
            // in the other group or added second stay unlinked.
            Assert.True(effect.Add_Static_Provider("time", staticTime));
            Assert.True(effect.Add_Dynamic_Provider("model", null));
            Assert.True(effect.Add_Dynamic_Provider("model", new DataProvider<Model>(() => null)));
            Assert.True(effect.Add_Static_Provider("model", first));
            Assert.False(effect.Add_Static_Provider("model", second));
            effect.Connect();

            Assert.False(staticTime.Connected);
            Assert.True(first.Connected);
            Assert.False(second.Connected);
        }
    }
}
