/*
 * Serializes a BravodexResult into a JSON envelope holding gzip-compressed, AES-encrypted payload
 * bytes, and reads such envelopes back, including an older layout. On export, ToJsonObject builds
 * the inner object and CompressString gzips it. The key is the SHA-256 of the result time's
 * invariant text, and the IV is the first 16 bytes of the passphrase's SHA-256. On import,
 * FromEncryptedJson chooses key, IV and data offset from the fields present, then decrypts,
 * decompresses and hands the inner object to ReadModernFormat or ReadLegacyFormat. It then applies
 * build-dependent upgrades and recomputes points; ExportCount and Rng are static state shared by
 * all calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaFen.Utils
{
  internal static class ResultCodec
  {
    /// <summary>
    /// Incremented once per ToEncryptedJson call and written into the envelope header, so the value
    /// depends on how many exports ran earlier in the process.
    /// </summary>
    public static int ExportCount;
    public static RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();

    public static byte[] CreateRandomBytes(int length)
    {
      byte[] buffer = new byte[length];
      // Fills all length bytes from the shared cryptographic generator; a length of zero yields an
      // empty array.
      ResultCodec.Rng.GetBytes(buffer, 0, length);
      return buffer;
    }

    internal static void CopyStream(Stream source, Stream destination)
    {
      byte[] buffer = new byte[4096];
      int count;
      // Stream.Read returns 0 only at end of stream, so copying continues in 4096-byte chunks
      // until the source is exhausted.
      while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
        destination.Write(buffer, 0, count);
    }

    internal static byte[] CompressString(string text)
    {
      using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
      {
        using (MemoryStream output = new MemoryStream())
        {
          // The GZipStream must be disposed before ToArray so its final block and trailer reach
          // output; MemoryStream.ToArray still works after the gzip stream closes it.
          using (GZipStream gzipStream = new GZipStream((Stream) output, CompressionMode.Compress))
            ResultCodec.CopyStream((Stream) memoryStream, (Stream) gzipStream);
          return output.ToArray();
        }
      }
    }

    internal static string DecompressString(byte[] data)
    {
      using (MemoryStream memoryStream = new MemoryStream(data))
      {
        using (MemoryStream output = new MemoryStream())
        {
          using (GZipStream gzipStream = new GZipStream((Stream) memoryStream, CompressionMode.Decompress))
            ResultCodec.CopyStream((Stream) gzipStream, (Stream) output);
          // Assumes the compressed bytes hold UTF-8 text, as CompressString produces.
          return Encoding.UTF8.GetString(output.ToArray());
        }
      }
    }

    public static string ToEncryptedJson(this BravodexResult result, string passphrase)
    {
      JObject jobject = new JObject();
      jobject[StringDecryptor.GetString(13411)] = (JToken) result.UtcTime.Ticks;
      jobject[StringDecryptor.GetString(13420)] = (JToken) BravodexEngine.Version;
      // The 32 bytes come from the shared generator and are stored as JSON text.
      jobject[StringDecryptor.GetString(13428)] = (JToken) JsonConvert.SerializeObject((object) ResultCodec.CreateRandomBytes(32));
      // The inner object becomes JSON text and then gzip bytes; the bytes, not the text, are
      // encrypted below.
      byte[] bytes = ResultCodec.CompressString(ResultCodec.ToJsonObject(result).ToString());
      SHA256 shA256 = SHA256.Create();
      // A 32-byte SHA-256 digest sets a 256-bit AES key; the same invariant-culture time text must
      // be rebuilt on import to get this key back.
      byte[] rgbKey = shA256.ComputeHash(Encoding.UTF8.GetBytes(result.UtcTime.ToString((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture)));
      byte[] sourceArray = shA256.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
      // The header records the key length, the post-incremented ExportCount and the
      // passphrase-hash length, formatted by the StringDecryptor format string.
      jobject[StringDecryptor.GetString(13424)] = (JToken) string.Format(StringDecryptor.GetString(13439), (object) rgbKey.Length, (object) ResultCodec.ExportCount++, (object) sourceArray.Length);
      byte[] array;
      using (Aes aes = Aes.Create())
      {
        aes.Key = rgbKey;
        // A SHA-256 digest is 32 bytes, so this branch always runs here and keeps the first 16
        // bytes as the AES block-sized IV.
        if (sourceArray.Length > 16)
        {
          byte[] destinationArray = new byte[16];
          Array.Copy((Array) sourceArray, 0, (Array) destinationArray, 0, 16);
          aes.IV = destinationArray;
        }
        else
          aes.IV = sourceArray;
        ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
        using (MemoryStream memoryStream = new MemoryStream())
        {
          // Output layout is 32 random bytes, then the 32-byte passphrase hash, then ciphertext,
          // so encrypted data starts at byte 64.
          memoryStream.Write(ResultCodec.CreateRandomBytes(32), 0, rgbKey.Length);
          memoryStream.Write(sourceArray, 0, sourceArray.Length);
          // Disposing the CryptoStream writes the final padded block before memoryStream.ToArray
          // is read; BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
          using (CryptoStream cryptoStream = new CryptoStream((Stream) memoryStream, encryptor, CryptoStreamMode.Write))
          {
            using (BinaryWriter binaryWriter = new BinaryWriter((Stream) cryptoStream))
              binaryWriter.Write(bytes);
          }
          array = memoryStream.ToArray();
        }
      }
      // The byte array is stored as its JSON serialization, so readers deserialize the field's
      // string form back to byte[].
      jobject[StringDecryptor.GetString(13709)] = (JToken) JsonConvert.SerializeObject((object) array);
      return jobject.ToString();
    }

    /// <summary>
    /// Throws if required fields are missing, a header offset lies past the data, or decryption or
    /// parsing fails.
    /// </summary>
    public static BravodexResult FromEncryptedJson(string json, string passphrase, BravodexModes defaultMode = BravodexModes.Points3D)
    {
      BravodexResult bravodexResult = new BravodexResult();
      JsonSerializerSettings settings = new JsonSerializerSettings();
      settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
      settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
      settings.DateParseHandling = DateParseHandling.DateTimeOffset;
      // These settings decide how date values in the envelope are parsed, which matters for the
      // legacy key built from the parsed date text.
      JObject jobject = JsonConvert.DeserializeObject<JObject>(json, settings);
      byte[] bytes = JsonConvert.DeserializeObject<byte[]>(jobject[StringDecryptor.GetString(13704)].ToString());
      // Format 3 is assumed until the envelope lacks the header field; buildNumber stays 0 unless
      // a build is parsed.
      int formatVersion = 3;
      int buildNumber = 0;
      int ivOffset = 32;
      int ivLength = 32;
      int dataOffset = 0;
      byte[] keyBytes;
      byte[] ivBytes;
      // The header field marks the newer envelope; without it the older layouts below are used.
      if (jobject.ContainsKey(StringDecryptor.GetString(13719)))
      {
        bravodexResult.UtcTime = new DateTime((long) jobject[StringDecryptor.GetString(13714)]);
        // Fields 1 and 3 of the comma-split header become the IV offset and length; int.TryParse
        // sets them to 0 on failure, replacing the defaults of 32.
        string[] strArray = jobject[StringDecryptor.GetString(13719)].ToString().Split(',');
        int.TryParse(strArray[1], out ivOffset);
        int.TryParse(strArray[3], out ivLength);
        // Rebuilds the SHA-256 key from the invariant-culture text of the stored ticks, as on
        // export.
        keyBytes = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(bravodexResult.UtcTime.ToString((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture)));
        ivBytes = new byte[ivLength];
        Array.Copy((Array) bytes, ivOffset, (Array) ivBytes, 0, ivLength);
        // Ciphertext begins right after the IV bytes.
        dataOffset = ivOffset + ivLength;
        // The part after a 'b' is the build; one trailing letter is dropped first, so a second
        // part of 57c gives 57. Text with no 'b' or with several leaves the build at 0.
        string[] versionParts = jobject[StringDecryptor.GetString(13727)].ToString().Split('b');
        if (versionParts.Length == 2)
        {
          if (char.IsLetter(versionParts[1][versionParts[1].Length - 1]))
            versionParts[1] = versionParts[1].Remove(versionParts[1].Length - 1);
          int result;
          if (int.TryParse(versionParts[1], out result))
            buildNumber = result;
        }
      }
      else
      {
        // Older envelopes without the header field keep MD5-based 16-byte keys, that is AES-128.
        formatVersion = 2;
        // The key below hashes this parsed value's text, not its universal-time form, so changing
        // the settings above would change the key.
        DateTime dateTime = (DateTime) jobject[StringDecryptor.GetString(13714)];
        bravodexResult.UtcTime = dateTime.ToUniversalTime();
        // With the version field present, the IV is read from bytes 24 to 39 and the data starts
        // at 40; without it, the passphrase gives the key, the date gives the IV, and data starts
        // at 0.
        if (jobject.ContainsKey(StringDecryptor.GetString(13727)))
        {
          keyBytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(dateTime.ToString((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture)));
          ivBytes = new byte[16];
          Array.Copy((Array) bytes, 24, (Array) ivBytes, 0, 16);
          dataOffset = 40;
        }
        else
        {
          MD5 md5 = MD5.Create();
          keyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
          ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(dateTime.ToString((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture)));
          dataOffset = 0;
        }
      }
      byte[] decrypted;
      using (Aes aes = Aes.Create())
      {
        // The IV is cut to 16 bytes when longer, matching the truncation on export.
        if (ivBytes.Length > 16)
        {
          byte[] destinationArray = new byte[16];
          Array.Copy((Array) ivBytes, 0, (Array) destinationArray, 0, 16);
          aes.IV = destinationArray;
        }
        else
          aes.IV = ivBytes;
        aes.Key = keyBytes;
        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
        using (MemoryStream memoryStream = new MemoryStream(bytes))
        {
          // Skips the random prefix and stored IV so only ciphertext enters the decryptor.
          memoryStream.Seek((long) dataOffset, SeekOrigin.Begin);
          using (CryptoStream cryptoStream = new CryptoStream((Stream) memoryStream, decryptor, CryptoStreamMode.Read))
          {
            // Asking for the whole buffer length is enough, since the plaintext is shorter;
            // ReadBytes stops at end of stream and returns what was read.
            using (BinaryReader binaryReader = new BinaryReader((Stream) cryptoStream))
              decrypted = binaryReader.ReadBytes(bytes.Length);
          }
        }
      }
      JObject jobject1 = JObject.Parse(ResultCodec.DecompressString(decrypted));
      if (formatVersion == 3)
        bravodexResult.ReadModernFormat(jobject1, defaultMode);
      else
        bravodexResult.ReadLegacyFormat(jobject1, defaultMode);
      // Only sets the flag when some point is a flight point; it never clears a flag set by the
      // format reader.
      if (bravodexResult.InternalPoints.Find((Predicate<BravodexInternalPoint>) (c => c.IsFlightPoint)) != null)
        bravodexResult.FlagFlightPoints = true;
      // Modern files older than build 57 have each point's warning types normalized.
      if (formatVersion == 3 && buildNumber < 57)
      {
        foreach (BravodexInternalPoint bravodexInternalPoint in bravodexResult.InternalPoints)
        {
          foreach (BravodexWarning warning in bravodexInternalPoint.Warnings)
            warning.NormalizeWarningType();
        }
      }
      // Because buildNumber is 0 for legacy files and for builds that failed to parse, both also
      // get a leading pause point, unless flight points are present.
      if (buildNumber < 19 || formatVersion == 2)
      {
        if (bravodexResult.InternalPoints.Count > 0 && !bravodexResult.FlagFlightPoints)
        {
          BravodexInternalPoint bravodexInternalPoint = new BravodexInternalPoint();
          // The synthetic point gets ID one below the first point, and its Timestamp is the first
          // timestamp minus that point's MovementTime; for example, 4.0 - 1.5 gives 2.5.
          bravodexInternalPoint.ID = bravodexResult.InternalPoints[0].ID - 1;
          bravodexInternalPoint.IsPausePoint = true;
          bravodexInternalPoint.MovementTime = 0.0;
          bravodexInternalPoint.Timestamp = bravodexResult.InternalPoints[0].Timestamp - bravodexResult.InternalPoints[0].MovementTime;
          bravodexInternalPoint.Quat = bravodexResult.ReferenceQuat;
          bravodexInternalPoint.Quat_PreHS = bravodexResult.ReferenceQuat;
          bravodexInternalPoint.XYZ_BF = new double[3];
          bravodexInternalPoint.XYZ_LF = new double[3];
          bravodexInternalPoint.XYZ_RawPreHS = new double[3];
          bravodexResult.InternalPoints.Insert(0, bravodexInternalPoint);
        }
      }
      // Points are computed before tools are added, and computed again after tools are parsed.
      bravodexResult.CalculatePoints();
      if (formatVersion == 3 && jobject1.ContainsKey(StringDecryptor.GetString(13735)))
      {
        // Any exception while parsing tools is swallowed; tools added before the failure stay in
        // the list.
        try
        {
          List<string> stringList = JsonConvert.DeserializeObject<List<string>>(jobject1[StringDecryptor.GetString(13735)].ToString());
          if (stringList != null)
          {
            foreach (string toolString in stringList)
              bravodexResult.Tools.Add(BravodexTool.ParseTool(toolString, bravodexResult));
          }
        }
        catch (Exception)
        {
        }
        bravodexResult.CalculatePoints();
      }
      return bravodexResult;
    }

    /// <summary>
    /// Nested values (quaternion, points, device, tool descriptions) are stored as JSON text
    /// strings inside the object; this is why the readers call ToString and then deserialize again.
    /// </summary>
    public static JObject ToJsonObject(this BravodexResult result)
    {
      JObject jobject = new JObject();
      jobject[StringDecryptor.GetString(13741)] = (JToken) result.UtcTime;
      jobject[StringDecryptor.GetString(13749)] = (JToken) result.Mode.ToString();
      jobject[StringDecryptor.GetString(13744)] = (JToken) result.TotalTime;
      jobject[StringDecryptor.GetString(13754)] = (JToken) result.FlagGimbalFix;
      jobject[StringDecryptor.GetString(13768)] = (JToken) JsonConvert.SerializeObject((object) result.ReferenceQuat);
      jobject[StringDecryptor.GetString(13777)] = (JToken) JsonConvert.SerializeObject((object) result.InternalPoints);
      jobject[StringDecryptor.GetString(13778)] = (JToken) JsonConvert.SerializeObject((object) result.Device);
      List<string> stringList = new List<string>();
      // Tools are saved as GetDescription strings, which FromEncryptedJson turns back into tools
      // with BravodexTool.ParseTool.
      foreach (BravodexTool bravodexTool in result.Tools)
        stringList.Add(bravodexTool.GetDescription());
      jobject[StringDecryptor.GetString(13787)] = (JToken) JsonConvert.SerializeObject((object) stringList);
      jobject[StringDecryptor.GetString(13793)] = (JToken) result.ProjectionModeSetting.ToString();
      jobject[StringDecryptor.GetString(13814)] = (JToken) result.FlagFlightPoints;
      return jobject;
    }

    public static void ReadModernFormat(
      this BravodexResult result,
      JObject data,
      BravodexModes defaultMode = BravodexModes.Calibration)
    {
      // Case-insensitive Enum.Parse throws on a name not in BravodexModes.
      result.Mode = (BravodexModes) Enum.Parse(typeof (BravodexModes), data[StringDecryptor.GetString(13573)].ToString(), true);
      // A stored mode equal to the enum's zero value is replaced by defaultMode.
      if (result.Mode == default (BravodexModes))
        result.Mode = defaultMode;
      result.TotalTime = (int) data[StringDecryptor.GetString(13568)];
      result.FlagGimbalFix = (bool) data[StringDecryptor.GetString(13578)];
      result.ReferenceQuat = JsonConvert.DeserializeObject<double[]>(data[StringDecryptor.GetString(13592)].ToString());
      result.InternalPoints = JsonConvert.DeserializeObject<List<BravodexInternalPoint>>(data[StringDecryptor.GetString(13601)].ToString());
      result.Device = JsonConvert.DeserializeObject<DeviceModel>(data[StringDecryptor.GetString(13602)].ToString());
      // The flight-point flag is optional and is left unchanged when absent.
      if (data.ContainsKey(StringDecryptor.GetString(13611)))
        result.FlagFlightPoints = (bool) data[StringDecryptor.GetString(13611)];
      result.ProjectionModeSetting = (BravodexProjection2D.ProjectionModeEnum) Enum.Parse(typeof (BravodexProjection2D.ProjectionModeEnum), data[StringDecryptor.GetString(13630)].ToString(), true);
    }

    public static void ReadLegacyFormat(
      this BravodexResult result,
      JObject data,
      BravodexModes defaultMode)
    {
      // Legacy data always marks the result as needing an update and uses defaultMode together
      // with the default projection mode.
      result.HasPendingUpdate = true;
      result.Mode = defaultMode;
      result.ProjectionModeSetting = default (BravodexProjection2D.ProjectionModeEnum);
      result.TotalTime = (double) data[StringDecryptor.GetString(13647)];
      result.FlagGimbalFix = (bool) data[StringDecryptor.GetString(13650)];
      result.ReferenceQuat = JsonConvert.DeserializeObject<double[]>(data[StringDecryptor.GetString(13664)].ToString());
      result.Device = JsonConvert.DeserializeObject<DeviceModel>(data[StringDecryptor.GetString(13673)].ToString());
      List<JObject> jobjectList = JsonConvert.DeserializeObject<List<JObject>>(data[StringDecryptor.GetString(13686)].ToString());
      // Any entry in this list switches to the flight-point branch below, unless the mode is
      // DigitalLevel.
      result.FlagFlightPoints = jobjectList.Count > 0;
      result.InternalPoints = new List<BravodexInternalPoint>();
      int pointCount = (int) data[StringDecryptor.GetString(12933)];
      double timestamp = 0.0;
      // Points are spaced evenly over TotalTime: 10 seconds over 4 points gives 2.5. Because this
      // is double division, a count of 0 gives infinity or NaN rather than throwing.
      double interval = result.TotalTime / (double) pointCount;
      JsonConvert.DeserializeObject<double[]>(data[StringDecryptor.GetString(12940)].ToString());
      JsonConvert.DeserializeObject<double[]>(data[StringDecryptor.GetString(12948)].ToString());
      JsonConvert.DeserializeObject<List<double[]>>(data[StringDecryptor.GetString(12956)].ToString());
      List<double[]> positions = JsonConvert.DeserializeObject<List<double[]>>(data[StringDecryptor.GetString(12967)].ToString());
      List<double[]> quats = JsonConvert.DeserializeObject<List<double[]>>(data[StringDecryptor.GetString(12974)].ToString());
      double[] upQuat = new double[4]{ 0.0, 0.0, 1.0, 0.0 };
      List<JObject> segments = JsonConvert.DeserializeObject<List<JObject>>(data[StringDecryptor.GetString(12980)].ToString());
      int segmentIndex = 0;
      int tag = 0;
      // DigitalLevel keeps the raw positions in VectorCache and creates zero-vector pause points
      // with odd IDs 1, 3, 5 and so on; timestamps are interval, 2·interval, and so on.
      if (defaultMode == BravodexModes.DigitalLevel)
      {
        result.VectorCache = positions;
        for (int index = 0; index < pointCount; ++index)
        {
          BravodexInternalPoint bravodexInternalPoint = new BravodexInternalPoint();
          bravodexInternalPoint.ID = index * 2 + 1;
          bravodexInternalPoint.MovementTime = interval;
          timestamp += interval;
          bravodexInternalPoint.Timestamp = timestamp;
          bravodexInternalPoint.IsPausePoint = true;
          bravodexInternalPoint.Quat_PreHS = new double[4]
          {
            1.0,
            0.0,
            0.0,
            0.0
          };
          bravodexInternalPoint.Quat = quats[index];
          bravodexInternalPoint.XYZ_RawPreHS = new double[3];
          bravodexInternalPoint.XYZ_BF = new double[3];
          bravodexInternalPoint.XYZ_LF = new double[3];
          result.InternalPoints.Add(bravodexInternalPoint);
        }
      }
      else if (result.FlagFlightPoints)
      {
        // Putting ReferenceQuat first makes pause index 0 fall back to the reference orientation
        // when an entry has no quaternion of its own.
        quats.Insert(0, result.ReferenceQuat);
        double[] q2 = new double[4]{ 0.0, 0.0, 1.0, 0.0 };
        int pauseIndex = 0;
        int flightIndex = 0;
        foreach (JObject jobject in jobjectList)
        {
          double[] array = JsonConvert.DeserializeObject<double[]>(jobject[StringDecryptor.GetString(12999)].ToString());
          int pointType = (int) jobject[StringDecryptor.GetString(12995)];
          double[] q1;
          if (jobject.ContainsKey(StringDecryptor.GetString(13010)))
            q1 = JsonConvert.DeserializeObject<double[]>(jobject[StringDecryptor.GetString(13010)].ToString());
          else
            q1 = quats[pauseIndex];
          BravodexInternalPoint bravodexInternalPoint = new BravodexInternalPoint();
          // Type 0 is a pause point: it moves the timestamp forward one interval and restarts the
          // flight count. Other types are flight points timed from the last pause at the
          // accelerometer rate; with 100 Hz, the third flight point after 5.0 gets 5.0 + 2/100 =
          // 5.02.
          if (pointType == 0)
          {
            bravodexInternalPoint.MovementTime = interval;
            timestamp += interval;
            bravodexInternalPoint.Timestamp = timestamp;
            bravodexInternalPoint.IsPausePoint = true;
            flightIndex = 0;
          }
          else
          {
            bravodexInternalPoint.IsFlightPoint = true;
            bravodexInternalPoint.Timestamp = timestamp + (double) flightIndex / (double) result.Device.SampleFreq_Accel;
            ++flightIndex;
          }
          // A pause point gets the number of earlier pauses as its ID, and the flight points after
          // it share the next ID. Tag stays 0 for every point in this branch.
          bravodexInternalPoint.ID = pauseIndex;
          bravodexInternalPoint.Tag = tag;
          bravodexInternalPoint.Quat_PreHS = new double[4]
          {
            1.0,
            0.0,
            0.0,
            0.0
          };
          bravodexInternalPoint.Quat = q1;
          bravodexInternalPoint.XYZ_RawPreHS = new double[3];
          // Stored positions are taken as XYZ_LF; XYZ_BF is derived by rotating with the fixed
          // quaternion and then ReferenceQuat, both with the flag set.
          bravodexInternalPoint.XYZ_LF = array;
          double[] q = RotationMath.RotateVector(array, q2, true);
          bravodexInternalPoint.XYZ_BF = RotationMath.RotateVector(q, result.ReferenceQuat, true);
          result.InternalPoints.Add(bravodexInternalPoint);
          if (bravodexInternalPoint.IsPausePoint)
            ++pauseIndex;
        }
      }
      else
      {
        // Without flight points, stored positions become XYZ_BF, and XYZ_LF is derived through
        // ImuBFCorrectQ, ReferenceQuat and the fixed quaternion.
        for (int index = 0; index < pointCount; ++index)
        {
          BravodexInternalPoint bravodexInternalPoint = new BravodexInternalPoint();
          bravodexInternalPoint.ID = index * 2 + 1;
          bravodexInternalPoint.Tag = tag;
          bravodexInternalPoint.MovementTime = interval;
          timestamp += interval;
          bravodexInternalPoint.Timestamp = timestamp;
          bravodexInternalPoint.IsPausePoint = true;
          bravodexInternalPoint.Quat_PreHS = new double[4]
          {
            1.0,
            0.0,
            0.0,
            0.0
          };
          bravodexInternalPoint.Quat = quats[index];
          bravodexInternalPoint.XYZ_RawPreHS = new double[3];
          bravodexInternalPoint.XYZ_BF = positions[index];
          double[] q = RotationMath.RotateVector(RotationMath.RotateVector(positions[index], result.Device.ImuBFCorrectQ, true), result.ReferenceQuat, false);
          bravodexInternalPoint.XYZ_LF = RotationMath.RotateVector(q, upQuat, false);
          result.InternalPoints.Add(bravodexInternalPoint);
          // A segment whose index field plus one equals the number of points added so far raises
          // the tag for later points; a value of 4 turns the tag to 1 from the sixth point on.
          if (segments != null && segmentIndex < segments.Count && (int) segments[segmentIndex][StringDecryptor.GetString(13017)] + 1 == result.InternalPoints.Count)
          {
            ++tag;
            ++segmentIndex;
          }
        }
      }
    }
  }
}
