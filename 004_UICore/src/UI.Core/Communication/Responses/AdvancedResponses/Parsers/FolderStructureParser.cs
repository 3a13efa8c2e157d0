/*
 * Parses a single folder-listing response into a FolderStructure made of a root directory name and
 * its items. Each parameter is a 2-byte id, then a skipped byte, then the value. The header must
 * hold answer type 3 (id 1), return code 0 (id 2), the root name (id 11) and the item count (id
 * 8). Each following item is a name (id 9), a one-byte type (id 10) and a 4-byte size (id 7), in
 * that order. Any unexpected id or value returns a failure, and the declared count must match the
 * parsed items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public class FolderStructureParser : IResponseParser<Result<FolderStructure>>
    {
        private readonly List<AdvancedResponse> _advancedResponses;

        public FolderStructureParser(List<AdvancedResponse> advancedResponses)
        {
            _advancedResponses = advancedResponses;
        }

        public Result<FolderStructure> GetValue()
        {
            // Exactly one response is accepted; null, empty or multi-response lists fail.
            if (_advancedResponses == null || _advancedResponses.Count != 1)
            {
                return Result.Fail<FolderStructure>("There was either no response or there were more than one responses");
            }

            var response = _advancedResponses.First();
            if (!response.IsValid)
            {
                return Result.Fail<FolderStructure>("Response is invalid");
            }

            var shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            var intConverter = ByteToValueConverterFactory.Default.Get<int>();
            var stringConverter = ByteToValueConverterFactory.Default.Get<string>();

            var byteIndex = 0;

            var answerTypeIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, byteIndex, answerTypeIdBytes, 0, 2);
            var answerTypeId = (short)shortConverter.Convert(answerTypeIdBytes);

            if (answerTypeId != 1)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (Id): {answerTypeId}"));
            }

            // Steps over the 2-byte id and the skipped byte to reach the value; every "+= 3" below
            // means the same.
            byteIndex += 3;

            var answerType = response.Payload[byteIndex];
            if (answerType != 3)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect answer type value. Expected: 3, received: {answerType}"));
            }
            byteIndex++;

            var returnCodeIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, byteIndex, returnCodeIdBytes, 0, 2);
            var returnCodeId = (short)shortConverter.Convert(returnCodeIdBytes);

            if (returnCodeId != 2)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {returnCodeId}"));
            }

            byteIndex += 3;

            var returnCode = response.Payload[byteIndex];
            if (returnCode != 0)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect return code value. Expected: 0, received: {returnCode}"));
            }
            byteIndex++;

            var rootDirectoryIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, byteIndex, rootDirectoryIdBytes, 0, 2);
            var rootDirectoryId = (short)shortConverter.Convert(rootDirectoryIdBytes);

            if (rootDirectoryId != 11)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'root directory', received (Id): {rootDirectoryId}"));
            }

            byteIndex += 3;

            // String values carry a one-byte length before their bytes, so a name holds at most
            // 255 bytes. With a 4-byte root name, the count id starts at 16 and the first item at
            // 21.
            var rootDirectoryByteCount = response.Payload[byteIndex];
            byteIndex++;

            var rootDirectoryNameBytes = new byte[rootDirectoryByteCount];
            Buffer.BlockCopy(response.Payload, byteIndex, rootDirectoryNameBytes, 0, rootDirectoryByteCount);
            var rootDirectoryName = (string)stringConverter.Convert(rootDirectoryNameBytes);

            byteIndex += rootDirectoryByteCount;

            var numberOfItemsInDirectoryIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, byteIndex, numberOfItemsInDirectoryIdBytes, 0, 2);
            var numberOfItemsInDirectoryId = (short)shortConverter.Convert(numberOfItemsInDirectoryIdBytes);

            if (numberOfItemsInDirectoryId != 8)
            {
                return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'number of items', received (Id): {numberOfItemsInDirectoryId}"));
            }

            byteIndex += 3;

            var numberOfItemsInDirectoryBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, byteIndex, numberOfItemsInDirectoryBytes, 0, 2);
            // The count is read as a signed short and later compared with the number of items
            // parsed.
            var numberOfItemsInDirectory = (short)shortConverter.Convert(numberOfItemsInDirectoryBytes);
            byteIndex += 2;

            var folders = new List<FolderItem>();

            // Items are read until the index reaches PayloadLength. Each item takes 15 bytes plus
            // its name length, e.g. 23 bytes for an 8-byte name: 3+1+8 for the name, 3+1 for the
            // type and 3+4 for the size.
            while (byteIndex < response.PayloadLength)
            {
                var fileNameFolderNameIdBytes = new byte[2];
                Buffer.BlockCopy(response.Payload, byteIndex, fileNameFolderNameIdBytes, 0, 2);
                var fileNameFolderNameId = (short)shortConverter.Convert(fileNameFolderNameIdBytes);

                // The name must open each item; an item starting with any other id fails the whole
                // parse instead of being skipped.
                if (fileNameFolderNameId != 9)
                {
                    return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'item name', received (Id): {fileNameFolderNameId}"));
                }

                byteIndex += 3;

                var fileNameFolderNameLength = response.Payload[byteIndex];
                byteIndex++;

                var fileNameFolderNameBytes = new byte[fileNameFolderNameLength];
                Buffer.BlockCopy(response.Payload, byteIndex, fileNameFolderNameBytes, 0, fileNameFolderNameLength);
                var fileNameFolderName = (string)stringConverter.Convert(fileNameFolderNameBytes);
                byteIndex += fileNameFolderNameLength;

                var fileNameFolderTypeIdBytes = new byte[2];
                Buffer.BlockCopy(response.Payload, byteIndex, fileNameFolderTypeIdBytes, 0, 2);
                var fileNameFolderTypeId = (short)shortConverter.Convert(fileNameFolderTypeIdBytes);

                if (fileNameFolderTypeId != 10)
                {
                    return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'item type', received (Id): {fileNameFolderTypeId}"));
                }

                byteIndex += 3;

                // The raw byte becomes the FolderItemType value as it stands.
                var fileNameFolderType = (FolderItemType)response.Payload[byteIndex];
                byteIndex++;

                var fileNameFolderSizeIdBytes = new byte[2];
                Buffer.BlockCopy(response.Payload, byteIndex, fileNameFolderSizeIdBytes, 0, 2);
                var fileNameFolderSizeId = (short)shortConverter.Convert(fileNameFolderSizeIdBytes);

                if (fileNameFolderSizeId != 7)
                {
                    return Result.Fail<FolderStructure>(GetErrorMessage($"Incorrect parameter received. Expected 'item size', received (Id): {fileNameFolderSizeId}"));
                }

                byteIndex += 3;

                var fileNameFolderSizeBytes = new byte[4];
                Buffer.BlockCopy(response.Payload, byteIndex, fileNameFolderSizeBytes, 0, 4);
                // The size is decoded by the factory's int converter from exactly 4 bytes, so it
                // stays within the int range.
                var fileNameFolderSize = (int)intConverter.Convert(fileNameFolderSizeBytes);
                byteIndex += 4;

                folders.Add(new FolderItem(fileNameFolderName, fileNameFolderType, fileNameFolderSize));
            }

            // A mismatch means the payload held more or fewer items than declared; this failure
            // has no GetErrorMessage prefix, and no partial structure is returned.
            if (folders.Count != numberOfItemsInDirectory)
            {
                return Result.Fail<FolderStructure>("Total of parsed items is not equal to the number specified in ACK");
            }

            return Result.Ok<FolderStructure>(new FolderStructure(rootDirectoryName, folders));
        }

        /// <summary>
        /// Joins a fixed context sentence directly to the detail text, with no separator.
        /// </summary>
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing folder structure ACK." + error;
        }
    }
}
