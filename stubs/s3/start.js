// The S3 server replacement: @20minutes/s3rver on 127.0.0.1, port S3_PORT (default 4569), one bucket
// named by S3_BUCKET (default "storage"), data in a temporary folder. Run with
// NODE_OPTIONS=--openssl-legacy-provider on Node 20.
const fs = require('node:fs')
const os = require('node:os')
const path = require('node:path')
const S3rver = require('@20minutes/s3rver')

new S3rver({
  address: '127.0.0.1',
  port: Number(process.env.S3_PORT || 4569),
  silent: true,
  allowMismatchedSignatures: true,
  directory: fs.mkdtempSync(path.join(os.tmpdir(), 's3-')),
  configureBuckets: [{ name: process.env.S3_BUCKET || 'storage' }],
}).run((err, { address, port } = {}) => {
  if (err) throw err
  console.log(`S3 replacement listening on http://${address}:${port}`)
})
