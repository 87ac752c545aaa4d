/*
 * Turns the settings on an SFTP object into an SSH.NET ConnectionInfo. BuildConnectionInfo first
 * collects authentication methods, reading a private key from a file path or a stream and passing
 * its text through KeyConverter, then creates the ConnectionInfo with or without a proxy. It
 * finally trims the cipher, key-exchange and MAC tables down to comma-separated allow-lists. In
 * FIPS mode the lists are fixed, otherwise they come from the override properties, and an empty
 * list leaves the library's defaults untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;
using Renci.SshNet;
using SshNet_Tests;

namespace TortaliaSoftware.NetSFtpLibrary.Implementation
{
    static class ConnectionInfoBuilder
    {
        /// <summary>
        /// Builds a collection of authentication methods to use
        /// </summary>
        /// <param name="sftp"></param>
        /// <returns></returns>
        private static List<AuthenticationMethod> BuildAuthenticationMethods(SFTP sftp)
        {
            // A private-key method is added if a key was supplied and a password method if
            // Password is not null; keyboard-interactive is always appended last, so the list is
            // never empty.
            var list = new List<AuthenticationMethod>();

            var ms = BuildOpenSshPrivateKey(sftp);
            if (ms != null)
            {
                PrivateKeyFile privateKeyFile;
                // A null or empty passphrase opens the key without one; otherwise the passphrase
                // is handed to PrivateKeyFile.
                if (string.IsNullOrEmpty(sftp.SshPassphrase))            
                    privateKeyFile = new PrivateKeyFile(ms);                
                else                
                    privateKeyFile = new PrivateKeyFile(ms, sftp.SshPassphrase);
                
                AuthenticationMethod authPrivateKey = new PrivateKeyAuthenticationMethod(sftp.UserName, new PrivateKeyFile[] { privateKeyFile });
                list.Add(authPrivateKey);
            }

            // An empty-string password still adds password authentication; only null skips it.
            if (sftp.Password != null)
            {
                AuthenticationMethod authPassword = new PasswordAuthenticationMethod(sftp.UserName, sftp.Password);
                list.Add(authPassword);
            }

            AuthenticationMethod authKeyboard = new KeyboardInteractiveAuthenticationMethod(sftp.UserName);
            list.Add(authKeyboard);
            
            return list;
        }

        private static MemoryStream BuildOpenSshPrivateKey(SFTP sftp)
        {
            string keyFileContents = string.Empty;

            // SshKeyFile wins when both sources are set; with neither, keyFileContents stays empty
            // and the method returns null.
            if (!string.IsNullOrEmpty(sftp.SshKeyFile))
            {
                //Build a MemoryStream from the SshKeyFile
                keyFileContents = System.IO.File.ReadAllText(sftp.SshKeyFile, Encoding.UTF8);
            }
            else if (sftp.SshKeyStream != null)
            {
                //Build a MemoryStream from the Stream.
                sftp.SshKeyStream.Seek(0, System.IO.SeekOrigin.Begin);
                // The stream is rewound and ToArray takes its whole contents, which are decoded as
                // UTF-8 text.
                keyFileContents = Encoding.UTF8.GetString(sftp.SshKeyStream.ToArray());
            }

            if (!string.IsNullOrEmpty(keyFileContents))
            {
                KeyConverter kc = new KeyConverter();
                var converted = kc.ConvertKey(keyFileContents, sftp.SshPassphrase);

                MemoryStream ms = new MemoryStream();
                var byteArray = Encoding.UTF8.GetBytes(converted);
                ms.Write(byteArray, 0, byteArray.Length);
                // Write leaves the position at the end, so rewinding to 0 is needed for the key to
                // be read from its start.
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                return ms;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a renci ssh connection client object
        /// </summary>
        /// <param name="sftp"></param>
        /// <returns></returns>
        public static ConnectionInfo BuildConnectionInfo(SFTP sftp)
        {
            ConnectionInfo info;
            var authMethods = BuildAuthenticationMethods(sftp);

            // A null Proxy or ProxyType.None connects directly; Http, Socks4 and Socks5 map
            // one-to-one onto SSH.NET's ProxyTypes, passing the proxy host, port and credentials.
            if (sftp.Proxy == null || sftp.Proxy.Type == Interfaces.ProxyType.None)
            {
                info = new ConnectionInfo(sftp.HostAddress, sftp.Port, sftp.UserName, authMethods.ToArray());
            }
            else
            {
                switch (sftp.Proxy.Type)
                {
                    case ProxyType.Http:
                        info = new ConnectionInfo(sftp.HostAddress, sftp.Port, sftp.UserName, ProxyTypes.Http, sftp.Proxy.Host, sftp.Proxy.Port,
                             sftp.Proxy.UserName, sftp.Proxy.Password, authMethods.ToArray());
                        break;
                    case ProxyType.Socks4:
                        info = new ConnectionInfo(sftp.HostAddress, sftp.Port, sftp.UserName, ProxyTypes.Socks4, sftp.Proxy.Host, sftp.Proxy.Port,
                             sftp.Proxy.UserName, sftp.Proxy.Password, authMethods.ToArray());
                        break;
                    case ProxyType.Socks5:
                        info = new ConnectionInfo(sftp.HostAddress, sftp.Port, sftp.UserName, ProxyTypes.Socks5, sftp.Proxy.Host, sftp.Proxy.Port,
                             sftp.Proxy.UserName, sftp.Proxy.Password, authMethods.ToArray());
                        break;
                    default:
                        // Any other ProxyType value throws before any algorithm filtering happens.
                        throw new NotSupportedException("Proxy.Type not supported: " + sftp.Proxy.Type.ToString());
                }
            }

            string ciphers = string.Empty;
            string kexs = string.Empty;
            string hmacs = string.Empty;

            // FIPS mode replaces all three override properties with fixed lists, so the overrides
            // are ignored in that mode.
            if (sftp.FipsCompliantMode)
            {
                ciphers = "aes128-ctr,aes128-cbc,aes192-ctr,aes192-cbc,aes256-ctr,aes256-cbc,3des-cbc";
                kexs = "diffie-hellman-group14-sha1,diffie-hellman-group-exchange-sha256,diffie-hellman-group-exchange-sha1";
                hmacs = "hmac-sha1,hmac-sha1-96,hmac-sha2-256,hmac-sha2-512";               
            }
            else
            {
                ciphers = sftp.OverrideCiphers;
                kexs = sftp.OverrideKeyExchanges;
                hmacs = sftp.OverrideMacs;
            }

            if (!string.IsNullOrEmpty(ciphers))
            {
                char[] delimiters = new char[] { ',' };
                // RemoveEmptyEntries drops blanks from input such as "aes128-ctr,,aes256-ctr";
                // List.Contains then matches names exactly and case-sensitively.
                var cipherlist = ciphers.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();                

                // Keys are copied with ToList first because a dictionary cannot be changed while
                // it is being enumerated. Every default algorithm not named in the list is
                // removed, and listed names the library does not have are ignored, so
                // "aes128-ctr,foo" leaves only aes128-ctr.
                foreach (var key in info.Encryptions.Keys.ToList())
                {
                    if (!cipherlist.Contains(key))
                        info.Encryptions.Remove(key);
                }
            }

            if (!string.IsNullOrEmpty(kexs))
            {
                char[] delimiters = new char[] { ',' };
                var kexlist = kexs.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (var key in info.KeyExchangeAlgorithms.Keys.ToList())
                {
                    if (!kexlist.Contains(key))
                        info.KeyExchangeAlgorithms.Remove(key);
                }

            }

            if (!string.IsNullOrEmpty(hmacs))
            {
                char[] delimiters = new char[] { ',' };
                var hmaclist = hmacs.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (var key in info.HmacAlgorithms.Keys.ToList())
                {
                    if (!hmaclist.Contains(key))
                        info.HmacAlgorithms.Remove(key);
                }
            }

            return info;
        }
    }
}
