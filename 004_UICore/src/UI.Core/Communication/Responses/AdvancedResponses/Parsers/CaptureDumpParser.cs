/*
 * Checks a single file-dump response and builds a FileDumpStructure holding a folder name and its
 * file names. Each parameter is a 2-byte id, then one skipped byte, then a value. The header ids
 * 1, 2 and 11 must carry answer type 2 and return code 0 before the folder name is read. Every
 * failed check returns the same "Invalid response" failure, and the number of names collected must
 * equal the declared file count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    internal class CaptureDumpParser : IResponseParser<Result<FileDumpStructure>>
    {
        private readonly List<AdvancedResponse> _responses;

        public CaptureDumpParser(List<AdvancedResponse> responses)
        {
            _responses = responses;
        }

        public Result<FileDumpStructure> GetValue()
        {
            // Exactly one response is accepted; null, empty or multi-response lists fail.
            if (_responses == null || _responses.Count != 1)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }

            var response = _responses.First();
            if (!response.IsValid)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }

            var shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            var stringConverter = ByteToValueConverterFactory.Default.Get<string>();

            // The header is read at fixed offsets: answer type at 3, return code at 7, folder name
            // length at 11 and the name from 12. currentIndex is only advanced to 12 alongside
            // these reads and is not used for them.
            int currentIndex = 0;

            var answerTypeIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, 0, answerTypeIdBytes, 0, 2);
            var answerTypeId = (short)shortConverter.Convert(answerTypeIdBytes);
            if (answerTypeId != 1)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }

            var answerType = response.Payload[3];
            if (answerType != 2)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }
            currentIndex += 4;

            var returnCodeIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, 4, returnCodeIdBytes, 0, 2);
            var returnCodeId = (short)shortConverter.Convert(returnCodeIdBytes);
            if (returnCodeId != 2)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }

            var returnCode = response.Payload[7];
            if (returnCode != 0)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }
            currentIndex += 4;

            var folderNameIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, 8, folderNameIdBytes, 0, 2);
            var folderNameId = (short)shortConverter.Convert(folderNameIdBytes);

            if (folderNameId != 11)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }
            currentIndex += 2;

            var folderNameByteCount = response.Payload[11];
            currentIndex += 2;

            var folderNameBytes = new byte[folderNameByteCount];
            Buffer.BlockCopy(response.Payload, 12, folderNameBytes, 0, folderNameByteCount);
            var folderName = (string)stringConverter.Convert(folderNameBytes);
            var fileDumpStructure = new FileDumpStructure(folderName);

            // From here on, offsets depend on the folder name length. With a 5-byte name, the
            // file-count id is at 17, its value at 20 and 21, and the file list begins at 22.
            currentIndex += folderNameByteCount;

            var numberOfFilesIdBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, currentIndex, numberOfFilesIdBytes, 0, 2);
            var numberOfFilesId = (short)shortConverter.Convert(numberOfFilesIdBytes);

            if (numberOfFilesId != 8)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }
            // Steps over the id and the byte after it to land on the 2-byte count.
            currentIndex += 3;

            var numberOfItemsBytes = new byte[2];
            Buffer.BlockCopy(response.Payload, currentIndex, numberOfItemsBytes, 0, 2);
            var numberOfFiles = (short)shortConverter.Convert(numberOfItemsBytes);
            currentIndex += 2;

            // Entries are read until the index reaches PayloadLength; any entry whose id is not 9
            // fails the whole parse.
            while (currentIndex < response.PayloadLength)
            {
                var fileNameIdBytes = new byte[2];
                Buffer.BlockCopy(response.Payload, currentIndex, fileNameIdBytes, 0, 2);
                var fileNameId = (short)shortConverter.Convert(fileNameIdBytes);

                if (fileNameId != 9)
                {
                    return Result.Fail<FileDumpStructure>("Invalid response");
                }
                currentIndex += 2;

                // The length byte sits one byte past the id, after a skipped byte, and the name
                // follows it. Each entry therefore spans 4 bytes plus the name length, e.g. 10
                // bytes for a 6-byte name.
                var fileNameByteCount = response.Payload[currentIndex + 1];

                var fileNameBytes = new byte[fileNameByteCount];

                Buffer.BlockCopy(response.Payload, currentIndex + 2, fileNameBytes, 0, fileNameByteCount);
                var fileName = (string)stringConverter.Convert(fileNameBytes);
                fileDumpStructure.FileNames.Add(fileName);

                currentIndex += fileNameByteCount;
                currentIndex += 2;
            }

            // If the names read differ from the declared count, the parse fails and no partial
            // dump is returned.
            if (fileDumpStructure.FileNames.Count != numberOfFiles)
            {
                return Result.Fail<FileDumpStructure>("Invalid response");
            }

            return Result.Ok<FileDumpStructure>(fileDumpStructure);
        }
    }
}
