// TRN2's multiplayer backend: parse-server on PostgreSQL, pushes only logged (no device push service here).
const express = require('express');
const { ParseServer } = require('parse-server');

const port = 1337;
const pushAdapter = {
  getValidPushTypes: () => ['ios', 'android'],
  send: (body, installations) => {
    console.log('push', JSON.stringify(body.data), 'to', installations.map(i => i.installationId).join(','));
    return Promise.resolve([]);
  },
};

// The game's classes, declared so that a field the game first writes as null (a ghost not yet raced) exists:
// the PostgreSQL adapter cannot update a column it has not created. Ghosts are objects { base64 } (it cannot update Bytes either).
const user = { type: 'Pointer', targetClass: 'TRN2User' };
const matchFields = { p0: user, p1: user, scoreP0: { type: 'Number' }, scoreP1: { type: 'Number' }, turn: { type: 'Number' }, pendingId: { type: 'String' } };
for (const race of ['race0', 'race1']) {
  Object.assign(matchFields, { [race + 'scenario']: { type: 'String' }, [race + 'circuitIdx']: { type: 'Number' } });
  Object.assign(matchFields, { [race + 'ghostP0']: { type: 'Object' }, [race + 'ghostP1']: { type: 'Object' } });
}
const everyone = { '*': true };
const classLevelPermissions = { find: everyone, get: everyone, count: everyone, create: everyone, update: everyone, delete: everyone, addField: everyone };
const definitions = [
  { className: 'TRN2User', fields: { facebookId: { type: 'String' } }, classLevelPermissions },
  { className: 'Match', fields: matchFields, classLevelPermissions },
  { className: 'PendingMatch', fields: matchFields, classLevelPermissions },
];

async function main() {
  const server = new ParseServer({
    appId: 'trn2',
    restAPIKey: 'trn2-rest',
    masterKey: 'trn2-master',
    databaseURI: process.env.DATABASE_URI || 'postgres://trn2:trn2@127.0.0.1:5432/trn2',
    serverURL: `http://127.0.0.1:${port}/parse`,
    allowClientClassCreation: true,
    schema: { definitions },
    push: { adapter: pushAdapter },
    // The game's pushes: only the server holds the master key that Parse asks of a push. Its cloud code calls the
    // server over HTTP (this version's direct access cannot route the paramless /push).
    directAccess: false,
    cloud: Parse => {
      Parse.Cloud.define('sendPushToChannel', req =>
        Parse.Push.send({ channels: [req.params.channel], data: { alert: req.params.message } }, { useMasterKey: true }));
    },
  });
  await server.start();
  const app = express();
  app.use('/parse', server.app);
  app.listen(port, '127.0.0.1', () => console.log(`parse-server on http://127.0.0.1:${port}/parse`));
}

main();
