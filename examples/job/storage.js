// Reads the storage emulator (Azurite, the well-known development account) for the worked example of the README:
//   node examples/job/storage.js events <jobId>             every event message of the job in the tenant's event queues, oldest first
//   node examples/job/storage.js blobs <container> [prefix]  the blobs of a container
//   node examples/job/storage.js get <container> <blob>      one blob to stdout
const crypto = require('crypto');
const account = 'devstoreaccount1';
const key = 'Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==';

// An account SAS for reading and listing blobs and queues, valid for an hour.
const expiry = new Date(Date.now() + 3600e3).toISOString().replace(/\.\d+Z$/, 'Z');
const fields = { sv: '2019-02-02', ss: 'bq', srt: 'sco', sp: 'rlp', se: expiry, spr: 'http' };
const toSign = [account, fields.sp, fields.ss, fields.srt, '', fields.se, '', fields.spr, fields.sv, ''].join('\n');
const sig = crypto.createHmac('sha256', Buffer.from(key, 'base64')).update(toSign, 'utf8').digest('base64');
const sas = new URLSearchParams({ ...fields, sig }).toString();

async function request(port, path, query) {
  const response = await fetch(`http://127.0.0.1:${port}/${account}${path}?${query ? query + '&' : ''}${sas}`);
  if (!response.ok) throw new Error(`${response.status} ${path}: ${await response.text()}`);
  return response;
}
const all = (xml, tag) => [...xml.matchAll(new RegExp(`<${tag}>([\\s\\S]*?)</${tag}>`, 'g'))].map(m => m[1]);
const text = s => s.replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&apos;/g, "'").replace(/&amp;/g, '&');

async function events(jobId) {
  // Only the queues the message publishers write ("…queue", and "…topic" for Service Bus topics): reading a
  // message hides it, so the service's own work, bus, audit and error queues are left alone.
  const queues = all(await (await request(10001, '', 'comp=list')).text(), 'Name').filter(name => /(queue|topic)$/.test(name));
  const found = [];
  for (const queue of queues) {
    // Peeking shows only the first 32 messages, so the queue is walked: each message read is hidden for 2 seconds.
    for (const seen = new Set(); ;) {
      const xml = await (await request(10001, `/${queue}/messages`, 'numofmessages=32&visibilitytimeout=2')).text();
      const messages = all(xml, 'QueueMessage').filter(message => !seen.has(all(message, 'MessageId')[0]));
      if (messages.length === 0) break;
      for (const message of messages) {
        seen.add(all(message, 'MessageId')[0]);
        const raw = text(all(message, 'MessageText')[0] || '');
        const body = /^[A-Za-z0-9+/=]+$/.test(raw) ? Buffer.from(raw, 'base64').toString('utf8').replace(/^\uFEFF/, '') : raw;
        if (body.includes(jobId)) found.push({ time: new Date(all(message, 'InsertionTime')[0]), queue, body });
      }
    }
  }
  found.sort((a, b) => a.time - b.time).forEach(e => console.log(`${e.queue}: ${e.body}`));
}

async function blobs(container, prefix) {
  const xml = await (await request(10000, `/${container}`, `restype=container&comp=list${prefix ? '&prefix=' + encodeURIComponent(prefix) : ''}`)).text();
  for (const blob of all(xml, 'Blob')) console.log(`${all(blob, 'Content-Length')[0].padStart(10)}  ${text(all(blob, 'Name')[0])}`);
}

async function get(container, blob) {
  process.stdout.write(Buffer.from(await (await request(10000, `/${container}/${blob}`)).arrayBuffer()));
}

const [command, ...args] = process.argv.slice(2);
({ events, blobs, get }[command] || (() => { throw new Error('usage: events <jobId> | blobs <container> [prefix] | get <container> <blob>'); }))(...args)
  .catch(error => { console.error(error.message); process.exit(1); });
