// Loaded into Azurite by scripts/start-azurite (node --require). Azurite, like any Node server, answers 204 No Content
// without a Content-Length header; Azure Storage sends "Content-Length: 0". Mono 6.8's HttpWebRequest closes a
// keep-alive connection after a response with neither Content-Length nor chunked encoding, and when that close comes
// before the completion of the request's own header write has run, it reports the request as failed though its
// answer came: the storage client then sends it again (a repeated queue message delete gets 404). So 204 answers get
// the header Azure Storage sends.
const http = require('http');
const writeHead = http.ServerResponse.prototype.writeHead;
http.ServerResponse.prototype.writeHead = function (statusCode, ...rest) {
  if (statusCode === 204 && !this.hasHeader('content-length')) this.setHeader('Content-Length', '0');
  return writeHead.call(this, statusCode, ...rest);
};
