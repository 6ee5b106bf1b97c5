/*
 * Round-trips content keys through CPIX and key seeds through PSKC, using documents encrypted for
 * TestCertificates.Recipient and signed with TestCertificates.Signer. It then checks that edited
 * documents and the wrong decryption certificate are refused. Cpix and Pskc build a fresh document
 * on each call from the fixed Id, Key and Seed, so every test starts from unedited text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Calsato.Security.Containers;
using InvalidCpixException = Calsato.Security.Containers.Cpix.InvalidCpixException;
using Xunit;

namespace Alsavex.Tests.Containers
{
    public class ContainerTests
    {
        private static readonly Guid Id = Guid.Parse("01020304-0506-0708-090a-aabbccddeeff");
        private static readonly byte[] Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        /// <summary>
        /// 30 bytes, i * 7 for i from 1 to 30, and every one of these values fits in a byte.
        /// </summary>
        private static readonly byte[] Seed = Enumerable.Range(1, 30).Select(i => (byte)(i * 7)).ToArray();

        private static string Cpix()
        {
            var container = new ContentKeyContainer();
            container.ContentKeys.Add(new ContentKey { Id = Id, Data = Key });
            // A second key with a random ID makes the round trip check the count and order of keys
            // as well.
            container.ContentKeys.Add(new ContentKey { Id = Guid.NewGuid(), Data = new byte[16] });
            return container.ToCpix(TestCertificates.Recipient, TestCertificates.Signer);
        }

        private static string Pskc()
        {
            var container = new KeySeedContainer();
            container.KeySeeds.Add(new KeySeed { Id = Id, Data = Seed });
            return container.ToPskc(TestCertificates.Recipient, TestCertificates.Signer);
        }

        [Fact]
        public void CpixRoundTripGivesBackTheContentKeys()
        {
            var cpix = Cpix();
            var keys = ContentKeyContainer.FromCpix(cpix, TestCertificates.Recipient).ContentKeys;

            // The key ID is written as the CPIX standard's kid attribute.
            Assert.Equal(Id.ToString(), XDocument.Parse(cpix).Descendants(XName.Get("ContentKey", "urn:dashif:org:cpix")).First().Attribute("kid")?.Value);
            Assert.Equal(2, keys.Count);
            Assert.Equal(Id, keys[0].Id);
            Assert.Equal(Key, keys[0].Data);
            Assert.Equal(new byte[16], keys[1].Data);
        }

        [Fact]
        public void PskcRoundTripGivesBackTheKeySeed()
        {
            var seed = KeySeedContainer.FromPskc(Pskc(), TestCertificates.Recipient).KeySeeds.Single();

            Assert.Equal(Id, seed.Id);
            Assert.Equal(Seed, seed.Data);
        }

        [Fact]
        public void TamperedDocumentsAreRefused()
        {
            // String.Replace swaps every occurrence of the key ID text, which changes signed
            // content, so the signature no longer matches.
            var cpix = Cpix().Replace(Id.ToString(), Guid.NewGuid().ToString());
            var pskc = Pskc().Replace(Id.ToString(), Guid.NewGuid().ToString());

            Assert.Throws<InvalidSignatureException>(() => ContentKeyContainer.FromCpix(cpix, TestCertificates.Recipient));
            Assert.Throws<InvalidSignatureException>(() => KeySeedContainer.FromPskc(pskc, TestCertificates.Recipient));
        }

        [Fact]
        public void WrongDecryptionCertificateIsRefused()
        {
            // The two formats report a wrong certificate with different exception types.
            // InvalidCpixException here is the alias declared above for the type in the Cpix
            // namespace.
            Assert.Throws<InvalidCpixException>(() => ContentKeyContainer.FromCpix(Cpix(), TestCertificates.Other));
            Assert.Throws<InvalidDecryptionCertificateException>(() => KeySeedContainer.FromPskc(Pskc(), TestCertificates.Other));
        }
    }
}
