/*
 * Performs a challenge-response exchange over a BLE property by writing a stored challenge, then
 * polling for a reply of at least 32 payload bytes. SetChallenge or Challenge must set the
 * challenge before Read runs, or Read returns null without writing. The platform's security buffer
 * lock holds the whole write-and-poll sequence, and the MTU is raised only around each read.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using System.Threading.Tasks;
    using Common;
    using CyveZo.App.HI.Platform;
    using global::BLE;

    public class GNCloudLogin : PlatformProperty
    {
        private const int ChallengeResponseSize = 32;
        private const int MaxNumberOfRetries = 10;

        /// <summary>
        /// Shared between SetChallenge, Challenge and Read, and kept after Read so later reads
        /// resend it.
        /// </summary>
        private byte[] challenge;

        public void SetChallenge(byte[] challenge)
        {
            this.challenge = challenge;
        }

        public Task<byte[]> Challenge(byte[] challenge)
        {
            this.challenge = challenge;
            return Read();
        }

        public override async Task<byte[]> Read()
        {
            using (await this.platform.SecurityBufferLock.LockAsync())
            {
                if (this.challenge == null)
                {
                    return null;
                }

                await this.Write(this.challenge);

                byte[] challengeResponse = null;
                int retryCounter = 1;

                // Runs at most 10 polls, each after a 500 ms delay, so giving up takes at least
                // about 5 seconds.
                while ((challengeResponse == null || challengeResponse.Length < ChallengeResponseSize) && retryCounter <= MaxNumberOfRetries)
                {
                    await Task.Delay(500);

                    await this.platform.Device.RequestMTU(BLEConstants.LargeMTU);
                    byte[] responseWithStatus = await base.InternalRead();
                    await this.platform.Device.RequestMTU(BLEConstants.NormalMTU);

                    // if we have the responce the status is the first of the byte[].
                    if (responseWithStatus != null && responseWithStatus.Length > 1)
                    {
                        // Drops the leading status byte, so a 33-byte read gives a 32-byte
                        // response and ends the loop.
                        challengeResponse = new byte[responseWithStatus.Length - 1];
                        Array.Copy(
                            responseWithStatus,
                            1,
                            challengeResponse,
                            0,
                            responseWithStatus.Length - 1);
                    }

                    retryCounter++;
                }

                if (challengeResponse != null && challengeResponse.Length >= ChallengeResponseSize)
                {
                    return challengeResponse;
                }

                // Reached when every poll returned too few bytes.
                return null;
            }
        }

        public override string ToString()
        {
            return "Cloud Login";
        }
    }
}
